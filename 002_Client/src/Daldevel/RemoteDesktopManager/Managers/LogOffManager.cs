/*
 * Logs off RDP sessions. LogOff gathers the opened RDP sessions for the given connections, asks
 * once unless confirmations are disabled, then logs each one off without asking again. Each
 * per-connection overload asks for itself unless forceDisableMessage is set, and resolves a
 * Default method to the global option. It then uses the agent logoff on a jump view when the
 * method allows it and the agent is available, and otherwise the keyboard macro when the method
 * allows that. The three-argument overload uses the view it is given, and the two-argument one
 * looks the view up by connection.
 */
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class LogOffManager
    {
        public static void LogOff(Connection[] connections)
        {
            var openedConnections = OpenedConnectionManager.GetOpenedConnectionsFromConnections(connections, ConnectionType.Rdp);

            if (openedConnections.Length == 0)
            {
                return;
            }

            if (!OptionManager.Options.DisableLogoffConfirmationMessage)
            {
                // With one session the question names that session's host user. With two or more
                // it is replaced by the count message, for example three sessions gives
                // LogOffFromXSessions with 3. Answering No cancels the log off for all of them.
                var message = string.Format(MsgResources.LogOffX, openedConnections[0].ConnectionResult.Connection.HostUserName);

                if (openedConnections.Length > 1)
                {
                    message = string.Format(MsgResources.LogOffFromXSessions, openedConnections.Length);
                }

                var result = Kernel.UIService.ShowYesNoQuestionMessage(message);

                if (result == DialogResult.No)
                {
                    return;
                }
            }

            foreach (var watcher in openedConnections)
            {
                // Passing true suppresses the per-session question, because the user already
                // answered once above.
                LogOffConnection(watcher.ConnectionResult.Connection, true);
            }
        }

        public static void LogOffConnection(Connection connection)
        {
            LogOffConnection(connection, false);
        }

        /// <summary>
        /// Same steps as the two-argument overload, but acts on the view the caller supplies
        /// instead of looking it up.
        /// </summary>
        public static void LogOffConnection(Connection connection, bool forceDisableMessage, BaseEmbeddedView view)
        {
            if (connection is null)
            {
                return;
            }

            if (!forceDisableMessage) //disable message here because it already asked before
            {
                if (!OptionManager.Options.DisableLogoffConfirmationMessage)
                {
                    var message = string.Format(MsgResources.LogOffX, connection.HostUserName);
                    var result = Kernel.UIService.ShowYesNoQuestionMessage(message);

                    if (result == DialogResult.No)
                    {
                        return;
                    }
                }
            }

            // A connection set to Default takes the method from the global options.
            var logOffMethod = connection.RDP.RDPLogOffMethod;
            if(logOffMethod == RDPLogOffMethod.Default)
            {
                logOffMethod = OptionManager.Options.RDPLogOffMethod;
            }

            if (view is IJumpView jView)
            {
                if (logOffMethod == RDPLogOffMethod.Agent || logOffMethod == RDPLogOffMethod.AgentFallbackToMacro)
                {
                    if (jView.IsAgentLogOffAvailable)
                    {
                        jView.LogOff();
                        return;
                    }
                }
            }

            // Reached when the agent path was not taken. With the Agent method alone, an
            // unavailable agent or a view that is not a jump view leads to no log off at all.
            if(logOffMethod == RDPLogOffMethod.KeyboardMacro || logOffMethod == RDPLogOffMethod.AgentFallbackToMacro)
            {
                view.LogOffMacro();
                return;
            }
        }

        public static void LogOffConnection(Connection connection, bool forceDisableMessage)
        {
            if (connection is null)
            {
                return;
            }

            if (!forceDisableMessage) //disable message here because it already asked before
            {
                if (!OptionManager.Options.DisableLogoffConfirmationMessage)
                {
                    var message = string.Format(MsgResources.LogOffX, connection.HostUserName);
                    var result = Kernel.UIService.ShowYesNoQuestionMessage(message);

                    if (result == DialogResult.No)
                    {
                        return;
                    }
                }
            }

            // Null when the connection has no open embedded view, or the view is not a
            // BaseEmbeddedView. The macro step below then does nothing.
            var view = Kernel.EmbeddedViewService.GetEmbeddedView(connection) as BaseEmbeddedView;

            var logOffMethod = connection.RDP.RDPLogOffMethod;
            if (logOffMethod == RDPLogOffMethod.Default)
            {
                logOffMethod = OptionManager.Options.RDPLogOffMethod;
            }

            if (view is IJumpView jView)
            {
                if (logOffMethod == RDPLogOffMethod.Agent || logOffMethod == RDPLogOffMethod.AgentFallbackToMacro)
                {
                    if (jView.IsAgentLogOffAvailable)
                    {
                        jView.LogOff();
                        return;
                    }
                }
            }

            // AgentFallbackToMacro arrives here only when the agent route was unavailable, so the
            // keyboard macro is tried instead.
            if (logOffMethod == RDPLogOffMethod.KeyboardMacro || logOffMethod == RDPLogOffMethod.AgentFallbackToMacro)
            {
                view?.LogOffMacro();
                return;
            }
        }
    }
}
