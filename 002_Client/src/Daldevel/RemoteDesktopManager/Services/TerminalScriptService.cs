/*
 * Exposes TerminalScriptManager's lookup of the open embedded SSH terminal for a connection
 * through ITerminalScriptService, forwarding the call unchanged and holding no state.
 */
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class TerminalScriptService : ITerminalScriptService, IService
    {
        public string ServiceName
        {
            get
            {
                return "TerminalScriptService";
            }
        }

        public SshTerminal GetOpenedEmbeddedTerminal(Connection connection)
        {
            return TerminalScriptManager.GetOpenedEmbeddedTerminal(connection);
        }
    }
}
