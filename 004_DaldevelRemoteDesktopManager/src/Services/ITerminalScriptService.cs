/*
 * Declares a service that returns the embedded SSH terminal opened for a given connection.
 */
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITerminalScriptService: IService
    {
        SshTerminal GetOpenedEmbeddedTerminal(Connection connection);
    }
}
