/*
 * Embedded terminal connector registered for native SSH shell entries and, with the extra value 2,
 * for Putty entries. CreateFrame creates an EmbeddedSshTerminalView and turns any exception into a
 * silent log and null. SetTerminal is a static helper that applies a connection's terminal
 * settings to a given SshTerminal and does nothing for a null terminal.
 */
using System;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(PuttyConnectionTypeDescriptor), 2, true)]
    public class EmbeddedSshTerminalConnector : EmbeddedConnector
    {
        public static void SetTerminal(SshTerminal terminal, Connection connection)
        {
            if (terminal == null)
            {
                return;
            }

            // Only a Putty connection in the DaldevelSsh sub-mode has its terminal settings
            // rebuilt from the Putty settings, overwriting connection.Terminal before setup.
            if (connection.ConnectionType == ConnectionType.Putty && connection.SubMode == (int) PuttyType.DaldevelSsh)
            {
                connection.Terminal = DaldevelTerminalManager.FromPuttyConnection(connection.Putty);
            }

            // Setup runs after the optional rebuild, so it sees the final Terminal value on the
            // connection.
            DaldevelTerminalManager.SetupSshTerminal(terminal, connection);
        }

        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedSshTerminalView(result);
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }
        }
    }
}
