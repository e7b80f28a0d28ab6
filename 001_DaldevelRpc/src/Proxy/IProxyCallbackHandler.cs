/*
 * Receives a proxied call by interface and procedure name, with its arguments and reflected
 * method, and returns the result.
 */
using System.Reflection;

namespace Daldevel.Rpc.Proxy
{
    public interface IProxyCallbackHandler
    {
        object HandleProxyCallback(string interfaceName, string procedureName, object[] parameters, MethodBase methodBase);
    }
}
