/*
 * Looks up the live terminal of a connection that is currently open in an embedded view, and
 * returns null when the connection type cannot host one or no such view is open.
 */
using System.Linq;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class TerminalScriptManager
	{
		public static SshTerminal GetOpenedEmbeddedTerminal(Connection connection)
		{
			if (connection == null) { return null; }

			// Only Telnet, SSH shell, PuTTY, and Kubernetes shells using the KubectlPluginWsl
			// sub-mode can have an embedded terminal.
			if (connection.ConnectionType != ConnectionType.Telnet && connection.ConnectionType != ConnectionType.SSHShell && connection.ConnectionType != ConnectionType.Putty) {
				if (connection.ConnectionType != ConnectionType.KubernetesShell || connection.SubMode != (int)KubernetesShellConnectionSubMode.KubectlPluginWsl) {
					return null;
				}
			}

			// The open view is found by connection ID; a view that is not an IDaldevelTerminalView
			// also yields null.
			return (EmbeddedViewManager.Children.FirstOrDefault(c => c.Connection != null && c.Connection.ID == connection.ID)?.EmbeddedView as IDaldevelTerminalView)?.Terminal;
		}
	}
}
