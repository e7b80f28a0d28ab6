/*
 * Contract for accepting a callee object to register.
 */
namespace Daldevel.Rpc.Proxy
{
    public interface ICalleeManager
    {
        void RegisterCallee(object callee);
    }
}
