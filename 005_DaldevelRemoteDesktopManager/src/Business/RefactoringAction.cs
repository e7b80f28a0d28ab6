/*
 * Serves as the base for the batch refactoring actions: each subclass implements DoExecute and
 * records what it did in four lists (added, deleted, edited, to select). The caller reads these
 * back as array copies after Execute returns, and Execute clears the lists before delegating, so
 * the results describe only the latest run. IsEnabled and IsVisible default to true and are
 * overridden to gate menu and ribbon entries. The static helpers build credential and VPN entries
 * from an existing connection, find sessions sharing credentials across
 * ConnectionService.Connections and rewrite links on connections, which lets the extract and
 * parent actions share this logic.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Collections.Generic;
    using RemoteDesktopManager;
    using RemoteDesktopManager.Kernel;
    using global::RemoteDesktopManager.AddOn;
    using Core.Graphics;

    public abstract class RefactoringAction
    {
        /// <summary>
        /// Implementations return false when nothing was done, including after cancelled dialogs,
        /// and report changes only through the MarkAs methods.
        /// </summary>
        protected abstract bool DoExecute(Connection[] connections);

        /// <summary>
        /// The result lists are cleared only by Reset and do not remove duplicates.
        /// </summary>
        private readonly List<Connection> addedConnectionList = new List<Connection>();
        private readonly List<Connection> deletedConnectionList = new List<Connection>();
        private readonly List<Connection> editedConnectionList = new List<Connection>();
        private readonly List<Connection> toSelectConnectionList = new List<Connection>();

        public const string GroupName_ConvertTo = "ConvertTo";
        public const string GroupName_Extractors = "Extractors";
        public const string GroupName_SubConnection = "SubConnection";
        public const string GroupName_Template = "Template";

        protected RefactoringAction()
        {
        }

        public Connection[] AddedConnection
        {
            // Each result property returns a new array, so callers cannot alter the lists through
            // it.
            get { return this.addedConnectionList.ToArray(); }
        }

        public BatchActionCategory Category { get; set; }

        public Connection[] DeletedConnection
        {
            get { return this.deletedConnectionList.ToArray(); }
        }

        public Connection[] EditedConnection
        {
            get { return this.editedConnectionList.ToArray(); }
        }

        public string GroupName { get; protected set; }

        public IImage LargeImage { get; protected set; }

        public string Name { get; protected set; }

        public IImage SmallImage { get; protected set; }

        public string Text { get; protected set; }

        public string TextRibbon { get; protected set; }

        public Connection[] ToSelectConnection
        {
            get { return this.toSelectConnectionList.ToArray(); }
        }

        /// <summary>
        /// Previous results are cleared before running, so the lists reflect this call alone.
        /// </summary>
        public bool Execute(Connection[] connections)
        {
            this.Reset();

            return this.DoExecute(connections);
        }

        public virtual bool IsEnabled(ConnectionControlStates states)
        {
            return true;
        }

        public virtual bool IsVisible(ConnectionControlStates states)
        {
            return true;
        }

        public virtual void Reset()
        {
            this.addedConnectionList.Clear();
            this.editedConnectionList.Clear();
            this.deletedConnectionList.Clear();
            this.toSelectConnectionList.Clear();
        }

        protected static void AttachCredentialEntryToConnection(Connection connection, Connection credentialEntry)
        {
            // Stored credentials are cleared before the link is set, so the connection relies only
            // on the entry identified by its ID string.
            connection.ClearCredential();

            connection.CredentialConnectionID = credentialEntry.ID.ToString();
            connection.CredentialConnectionGroup = string.Empty;
        }

        protected static void AttachExistingVpnToConnection(Connection connection, Connection vpnEntry)
        {
            // Every mode, the combined terminal-services-and-extract one too, becomes a plain
            // existing-session link, because the new VPN entry now carries the settings.
            connection.VPN.Application = VPNApplication.ExistingSession;

            // The VPN credential link is blanked because GetNewVpnFromConnection copied it to the
            // new entry's CredentialConnectionID, so that call has to run before this one.
            connection.VPN.ApplicationSubType = string.Empty;
            connection.VPN.ExistingSessionID = vpnEntry.ID.ToString();
            connection.VPN.VPNCredentialConnectionID = string.Empty;
        }

        /// <summary>
        /// Candidates are top-level connections (no Parent) that are not themselves selected. Each
        /// is returned as a clone given the source ID back, so a choice can be matched to the
        /// stored connection by ID. The selected check is a linear scan per connection.
        /// </summary>
        protected static Connection[] AvailableParents(Connection[] selectedConnections)
        {
            var availableParents = new List<Connection>();
            foreach (Connection connection in ConnectionService.Connections)
            {
                if (connection.Parent == null && !IsSelected(selectedConnections, connection.ID))
                {
                    Connection newConnectionClone = connection.Clone(false, false);
                    newConnectionClone.ID = connection.ID;
                    availableParents.Add(newConnectionClone);
                }
            }

            return availableParents.ToArray();
        }

        /// <summary>
        /// Keeps, in order, the connections whose ID is absent from the list: given the IDs of A
        /// and B and the input A, C, B, D, it returns C, D. The list holds whatever IDs the caller
        /// wants excluded: existing children in ParentConnectionRefactoring and former parents in
        /// UnParentConnectionRefactoring.
        /// </summary>
        protected static Connection[] ExcludeConnections(List<Guid> parentIDs, Connection[] convertedConnections)
        {
            List<Connection> list = new List<Connection>();

            foreach (Connection newConnection in convertedConnections)
            {
                if (!parentIDs.Contains(newConnection.ID))
                {
                    list.Add(newConnection);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Gathers domain, user name and password through ConnectionService's extractors into one
        /// value that is used for emptiness checks and comparison.
        /// </summary>
        protected static CredentialInfo GetCredentials(Connection connection)
        {
            CredentialInfo credential = new CredentialInfo();
            credential.Domain = ConnectionService.ExtractDomain(connection, false);
            credential.UserName = ConnectionService.ExtractUserName(connection, false);
            credential.Password = ConnectionService.ExtractPassword(connection, false);

            return credential;
        }

        /// <summary>
        /// Matches every connection whose extracted credentials compare equal to the given ones,
        /// except credential entries and the connection with the given ID, so the source session
        /// never appears in its own list.
        /// </summary>
        protected static Connection[] GetMatchingConnections(Guid connectionID, CredentialInfo credentialInfo)
        {
            var matchingConnectionsList = new List<Connection>();
            foreach(Connection connection in ConnectionService.Connections)
            {
                if(connection.ConnectionType != ConnectionType.CredentialEntry 
                    && GetCredentials(connection).IsEquals(credentialInfo)
                    && connectionID != connection.ID)
                {
                    matchingConnectionsList.Add(connection);
                }
            }

            return matchingConnectionsList.ToArray();
        }

        protected static Connection GetNewCredentialEntryFromConnection(Connection connection, string newCredentialEntryName, string group)
        {
            CredentialInfo credentials = GetCredentials(connection);

            // A connection without any credentials yields null, which callers treat as nothing to
            // extract.
            if(credentials.IsEmpty)
            {
                return null;
            }

            var result = ConnectionService.CreateConnectionInstance(ConnectionType.CredentialEntry, true);

            result.Name = newCredentialEntryName;
            result.Group = group;
            result.Credentials.Domain = credentials.Domain;
            result.Credentials.UserName = credentials.UserName;
            result.Credentials.Password = credentials.Password;
            // The new entry holds copies of the three values, with its credential type set to
            // override the user name.
            result.Credentials.CredentialType = CredentialResolverConnectionType.OverrideUsername;

            return result;
        }

        protected static Connection GetNewVpnFromConnection(Connection connection, string newVPNName)
        {
            var newVPN = ConnectionService.CreateConnectionInstance(ConnectionType.VPN, true);

            newVPN.Name = newVPNName;
            // Unlike a credential entry, whose group the caller chooses, the VPN entry is always
            // placed in the main form's current group.
            newVPN.Group = UIService.FrmMain.CurrentGroup;
            newVPN.CredentialConnectionID = connection.VPN.VPNCredentialConnectionID;
            // The VPN settings are cloned and then switched to extract mode, staying alive with
            // the session. The terminal settings are also cloned, but only when the source used
            // the combined terminal-services-and-extract application.
            newVPN.VPN = connection.VPN.Clone();
            newVPN.VPN.Mode = VPNMode.Extract;
            newVPN.VPN.CloseMode = VPNCloseMode.AliveWithSession;
            if (connection.VPN.Application == VPNApplication.MicrosoftTerminalServicesAndExtractVPN)
            {
                newVPN.Terminal = connection.Terminal.Clone();
            }

            return newVPN;
        }

        protected static bool IsSelected(IEnumerable<Connection> selected, Guid connectionID)
        {
            foreach (Connection connection in selected)
            {
                if (connection.ID == connectionID)
                {
                    return true;
                }
            }

            return false;
        }

        protected static void RemoveCredentialEntry(Connection connection)
        {
            connection.Credentials.Domain = string.Empty;
            connection.Credentials.UserName = string.Empty;
            connection.Credentials.Password = string.Empty;
        }

        protected static void RemoveDataEntry(Connection connection)
        {
            connection.DataEntry.Domain = string.Empty;
            connection.DataEntry.UserName = string.Empty;
            connection.DataEntry.Password = string.Empty;

            // Only the first credential data-entry type is removed; it is found first and removed
            // after the loop, so the collection is not changed while it is being enumerated.
            DataEntryConnectionTypeInfo foundDataEntry = null;

            foreach(var connectionType in connection.DataEntry.ConnectionTypes)
            {
                if(connectionType.DataEntryConnectionType == DataEntryConnectionType.Credential)
                {
                    foundDataEntry = connectionType;
                    break;
                }
            }

            if(foundDataEntry != null)
            {
                connection.DataEntry.ConnectionTypes.Remove(foundDataEntry);
            }
        }

        protected static void RemoveWebEntry(Connection connection)
        {
            connection.DataEntry.WebDomain = string.Empty;
            connection.DataEntry.WebUserName = string.Empty;
            connection.DataEntry.WebPassword = string.Empty;

            // This follows the same pattern as RemoveDataEntry, applied to the web browser fields
            // and type.
            DataEntryConnectionTypeInfo foundDataEntry = null;

            foreach (var connectionType in connection.DataEntry.ConnectionTypes)
            {
                if (connectionType.DataEntryConnectionType == DataEntryConnectionType.WebBrowser)
                {
                    foundDataEntry = connectionType;
                    break;
                }
            }

            if (foundDataEntry != null)
            {
                connection.DataEntry.ConnectionTypes.Remove(foundDataEntry);
            }
        }

        /// <summary>
        /// Returns an empty array when the source has no credentials or nothing matches, and null
        /// when the user cancels the selection list. Otherwise it returns only the connections the
        /// user picked, each already linked to the given entry ID with its group blanked and its
        /// stored credentials cleared.
        /// </summary>
        protected static Connection[] SearchAndApplyToAllMatchingSession(RefactoringAction action, Connection connection, string credentialEntryID)
        {
            CredentialInfo credentials = GetCredentials(connection);

            if (credentials.IsEmpty)
            {
                return new Connection[] { };
            }

            Connection[] oldCredentialsConnections = GetMatchingConnections(connection.ID, credentials);

            if (oldCredentialsConnections.Length == 0)
            {
                return new Connection[] { };
            }

            Connection[] selectedConnections = UIService.ShowRefactoringMatchingEntryList(oldCredentialsConnections);

            if (selectedConnections == null)
            {
                return null;
            }

            foreach (Connection similarConnection in selectedConnections)
            {
                similarConnection.CredentialConnectionID = credentialEntryID;
                similarConnection.CredentialConnectionGroup = string.Empty;
                similarConnection.ClearCredential();
            }

            return selectedConnections;
        }

        protected void MarkAsAdded(Connection connection)
        {
            // The MarkAs methods only append; the array overloads add all items in order and, like
            // List.AddRange, throw on a null array.
            this.addedConnectionList.Add(connection);
        }

        protected void MarkAsAdded(Connection[] connections)
        {
            this.addedConnectionList.AddRange(connections);
        }

        protected void MarkAsDeleted(Connection connection)
        {
            this.deletedConnectionList.Add(connection);
        }

        protected void MarkAsDeleted(Connection[] connections)
        {
            this.deletedConnectionList.AddRange(connections);
        }

        protected void MarkAsEdited(Connection connection)
        {
            this.editedConnectionList.Add(connection);
        }

        protected void MarkAsEdited(Connection[] connections)
        {
            this.editedConnectionList.AddRange(connections);
        }

        protected void MarkAsToSelect(Connection connection)
        {
            this.toSelectConnectionList.Add(connection);
        }

        protected void MarkAsToSelect(Connection[] connections)
        {
            this.toSelectConnectionList.AddRange(connections);
        }
    }
}
