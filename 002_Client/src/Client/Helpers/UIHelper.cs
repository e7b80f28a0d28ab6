/*
 * Builds the credential lists offered for selection. Each list starts with a placeholder meaning
 * prompt on connection, followed by the credentials of either the current UI engine or the private
 * engine, all sorted together.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Helpers
{
    public static class UIHelper
    {
        public static List<Connection> GetAvailableCredentials()
        {
            var credentials = new List<Connection>();

            var promptOnConnection = ConnectionService.CreateConnectionInstance(ConnectionType.Credential);
            // The placeholder is not stored anywhere; its Guid.Empty ID is the only thing setting
            // it apart from a real credential.
            promptOnConnection.ID = System.Guid.Empty;
            promptOnConnection.Name = "--- " + UIResources.lblPromptOnConnection + " ---";
            credentials.Add(promptOnConnection);

            EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries.ForEach(credential => { credentials.Add(credential); });

            // The ordinal sort compares character codes, so case matters ("b" sorts after "Z").
            // The placeholder is sorted with the others by NameFull rather than being kept first.
            credentials.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, System.StringComparison.Ordinal));
            return credentials;
        }

        /// <summary>
        /// Builds the same list, but from the private engine's credentials instead of the current
        /// UI engine's.
        /// </summary>
        public static List<Connection> GetAvailablePersonalCredentials()
        {
            var credentials = new List<Connection>();

            var promptOnConnection = ConnectionService.CreateConnectionInstance(ConnectionType.Credential);
            promptOnConnection.ID = System.Guid.Empty;
            promptOnConnection.Name = "--- " + UIResources.lblPromptOnConnection + " ---";
            credentials.Add(promptOnConnection);

            PrivateConnectionManager.Engine.CredentialsAndCredentialDataEntries.ForEach(credential => { credentials.Add(credential); });

            credentials.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, System.StringComparison.Ordinal));
            return credentials;
        }
    }
}
