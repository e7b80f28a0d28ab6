using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Client.Windows;
using Client.Views.Management;
using Client.Windows.TemporaryAccess;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AzureAD;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The actions of the client's menus, toolbars and dashboard on the selected entries and the
    /// current data source. Each action hands the work to the manager that owns it or opens the
    /// window for it.
    /// </summary>
    public static class ActionManager
    {
        /// <summary>
        /// The entry of the type chosen in the add window goes to the group selected in the source;
        /// it is added to the data source once its editor is accepted.
        /// </summary>
        public static void AddEntry(IConnectionSource source, AddConnectionType addConnectionType)
        {
            Connection connection;
            var window = new AddConnectionWindow { AddConnectionType = addConnectionType };
            try
            {
                if ((ResponseType)window.Run() != ResponseType.Accept || window.SelectedConnection == null)
                {
                    return;
                }
                connection = window.SelectedConnection;
            }
            finally
            {
                window.Destroy();
            }

            connection.Group = source?.CurrentGroup ?? string.Empty;
            if (ShowConnectionEditor(new ConnectionEditorParameters { Connection = connection, IsNew = true, ConnectionEditMode = ConnectionEditMode.FullEdit }) != DialogResult.OK)
            {
                return;
            }

            ConnectionManager.AddConnection(ConnectionManager.DataSource, connection, false);
            source?.RefreshView(false);
        }

        /// <summary>
        /// Picks a credential entry among the given ones, or among all credential entries of the
        /// current view.
        /// </summary>
        public static Connection BrowseCredentials(Connection[] connections = null)
        {
            return UIManager.ShowSelectCredentialsFromList(connections ?? EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries, string.Empty, false, false);
        }

        /// <summary>
        /// The Can* checks look at the stored values without resolving them.
        /// </summary>
        public static bool CanCopyDomain(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostDomain(connection, false));
        }

        public static bool CanCopyHostName(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetHost(connection));
        }

        public static bool CanCopyHostName(Connection[] connections)
        {
            return connections != null && connections.Any(CanCopyHostName);
        }

        /// <summary>
        /// A credential entry is asked resolved, as View password and Copy show it.
        /// </summary>
        public static bool CanCopyPassword(Connection connection)
        {
            return CanViewPassword(connection) && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostPassword(connection, connection.ConnectionType == ConnectionType.CredentialEntry));
        }

        public static bool CanCopyUrl(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetUrl(connection));
        }

        public static bool CanCopyUserName(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostUserName(connection, connection.ConnectionType == ConnectionType.CredentialEntry));
        }

        public static bool CanViewPassword(Connection connection)
        {
            return connection != null && SecurityRoleManager.CanViewPassword(connection);
        }

        /// <summary>
        /// A sub entry is checked in through its parent. Nothing happens where the data source
        /// keeps no entry states.
        /// </summary>
        public static void CheckIn(Connection connection, bool isAutomaticCheckIn = false)
        {
            if (connection == null || !ConnectionStateManager.IsSupported)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (ConnectionManager.DataSource.State.CheckIn(connection.ID))
            {
                LogManager.LogConnectionCheckedIn(connection);
            }

            ConnectionStateManager.RefreshConnectionStates();
        }

        public static void CheckIn(IConnectionSource source)
        {
            foreach (var connection in source.CurrentConnections)
            {
                CheckIn(connection);
            }
        }

        /// <summary>
        /// On closing, an entry checked out automatically by the current user is checked in again.
        /// </summary>
        public static void CheckInAutomaticallyOnClose(Connection connection)
        {
            if (ConnectionStateManager.IsAutomaticCheckOut(connection) && ConnectionStateManager.IsCheckOutFromCurrentUser(connection))
            {
                CheckIn(connection, true);
            }
        }

        /// <summary>
        /// Asks for the comment and the duration; no duration means the check-out does not expire.
        /// </summary>
        public static void CheckOut(Connection connection)
        {
            if (connection == null || !ConnectionStateManager.IsCheckoutSupported)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            string comment;
            DateTime? expirationDate;
            var window = new CheckOutSettingsPromptWindow(connection);
            try
            {
                if ((ResponseType)window.Run() != ResponseType.Ok)
                {
                    return;
                }

                comment = window.Comment;
                expirationDate = window.ExpirationMinutes > 0 ? DateTime.UtcNow.AddMinutes(window.ExpirationMinutes) : null;
            }
            finally
            {
                window.Destroy();
            }

            if (ConnectionManager.DataSource.State.CheckOut(connection, comment, expirationDate))
            {
                LogManager.LogConnectionCheckedOut(connection, comment, expirationDate);
            }

            ConnectionStateManager.RefreshConnectionStates();
        }

        public static void CheckOut(IConnectionSource source)
        {
            foreach (var connection in source.CurrentConnections)
            {
                CheckOut(connection);
            }
        }

        /// <summary>
        /// The automatic check stays silent when the version is current; a check the user asked
        /// for (isAutoUpdate false) runs in the background and reports its result.
        /// </summary>
        public static void CheckForUpdate(bool isAutoUpdate = true)
        {
            if (isAutoUpdate)
            {
                UpdateManager.CheckForUpdate();
            }
            else
            {
                UpdateManager.CheckForUpdateAsync(false, false);
            }
        }

        /// <summary>
        /// report receives each step as a line of text, when given.
        /// </summary>
        public static void ClearOfflineCache(BaseConnectionDataSource dataSource, Action<string> report)
        {
            OfflineManager.ClearCache(dataSource, report);
        }

        public static void CloseConnection(Connection connection)
        {
            ConnectionManager.CloseConnection(connection);
        }

        public static void CollapseAll(ITreeConnectionSource source)
        {
            source?.CollapseAll();
        }

        /// <summary>
        /// The settings pages save themselves when the window is closed with Ok.
        /// </summary>
        public static void CopyDomain(Connection connection)
        {
            ClipboardManager.Copy(ConnectionTypeManager.GetHostDomain(connection), true);
        }

        /// <summary>
        /// One host a line, in the order of the selection.
        /// </summary>
        public static void CopyHostName(Connection[] connections)
        {
            ClipboardManager.Copy(string.Join(Environment.NewLine, connections.Select(connection => ConnectionTypeManager.GetHost(connection, true)).Where(host => !string.IsNullOrEmpty(host))), true);
        }

        public static void CopyPassword(Connection connection)
        {
            ClipboardManager.CopySecure(ConnectionTypeManager.GetHostPassword(connection), true);
        }

        public static void CopyUrl(Connection connection)
        {
            ClipboardManager.Copy(ConnectionTypeManager.GetUrl(connection), true);
        }

        public static void CopyUserName(Connection connection)
        {
            ClipboardManager.Copy(ConnectionTypeManager.GetHostUserName(connection), true);
        }

        /// <summary>
        /// The first paste gives the user name, the next one the password.
        /// </summary>
        public static void CopyUserNameAndPassword(Connection connection)
        {
            ClipboardManager.CopySecure(new[] { ConnectionTypeManager.GetHostUserName(connection), ConnectionTypeManager.GetHostPassword(connection) }, true);
        }

        public static void DataSourceSystemPermissions()
        {
            RunDialog(new DataSourcePermissionsWindow(ConnectionManager.DataSource));
        }

        public static void DataSourceSystemSettings()
        {
            RunDialog(new DataSourceSettingsWindow(ConnectionManager.DataSource));
        }

        /// <summary>
        /// Edits the selected entry (or folder) of the source; the source then shows the saved entry.
        /// </summary>
        public static bool EditConnection(IConnectionSource source)
        {
            var connection = source?.IsGroupSelected == true ? source.CurrentGroupConnection : source?.CurrentConnection;
            if (connection == null || !EditConnection(connection))
            {
                return false;
            }

            source.RefreshView(false);
            return true;
        }

        /// <summary>
        /// The editor works on a copy (a sub entry's inside a copy of its parent, which its save
        /// stores); only an accepted edit is saved, with the entry as it was as the original. A
        /// renamed folder takes what it holds with it.
        /// </summary>
        public static bool EditConnection(Connection connection, object editParameter = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default)
        {
            var edited = connection.IsChild ? connection.Parent.Clone().Children.First(c => c.ID == connection.ID) : connection.Clone();
            if (ShowConnectionEditor(new ConnectionEditorParameters { Connection = edited, ConnectionEditMode = ConnectionEditMode.FullEdit }) != DialogResult.OK)
            {
                return false;
            }

            var oldGroup = connection.GroupMain;
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, connection, destination);
            if (connection.ConnectionType == ConnectionType.Group && oldGroup != edited.GroupMain)
            {
                RenameGroup(oldGroup, edited.GroupMain, edited.ID);
            }

            return true;
        }

        /// <summary>
        /// Executing an entry opens it in the given mode (embedded, external, or its view for a
        /// data entry).
        /// </summary>
        public static void ExecuteEntry(Connection connection, OpenConnectionMode mode)
        {
            if (mode == OpenConnectionMode.ViewEntry && connection?.ConnectionType == ConnectionType.DataEntry)
            {
                ShowConnectionEditor(new ConnectionEditorParameters { Connection = connection.Clone(), ConnectionEditMode = ConnectionEditMode.View, ShowGeneralTab = false });
                return;
            }

            OpenConnection(connection, mode);
        }

        public static void ExpandAll(ITreeConnectionSource source)
        {
            source?.ExpandAll();
        }

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode = OpenConnectionMode.Default)
        {
            return ConnectionManager.OpenConnection(connection, mode);
        }

        /// <summary>
        /// Opens the entries selected in the source.
        /// </summary>
        public static ConnectionResult OpenConnections(OpenConnectionMode mode, IConnectionSource source)
        {
            return OpenConnections(source?.CurrentConnections, mode, source);
        }

        /// <summary>
        /// warnOnMultipleOpen asks before opening many entries at once.
        /// </summary>
        public static ConnectionResult OpenConnections(Connection[] connections, OpenConnectionMode mode, IConnectionSource source, bool warnOnMultipleOpen = true)
        {
            return ConnectionManager.OpenConnections(connections, new OpenConnectionParameter(mode) { WarnOnMultipleOpen = warnOnMultipleOpen });
        }

        /// <summary>
        /// False when the user declines the exit confirmation (ConfirmExit option) or, with the
        /// "Opened session" option and a session open, the question about the open sessions.
        /// </summary>
        public static bool QuitApplication()
        {
            if (OptionManager.Options.ConfirmExit && !UIManager.ShowConfirmationMessage(MsgResources.DoYouWantToQuit))
            {
                return false;
            }

            if (OpenedConnectionManager.HasOpenedConnectionOnClose() && !UIManager.ShowConfirmationMessage(MsgResources.SessionsAreStillOpenDoYouWantToQuit))
            {
                return false;
            }

            return ApplicationManager.ForceExit();
        }

        public static void RefreshDashboard()
        {
            EmbeddedViewManager.RefreshDashboard(UIManager.FrmMain);
        }

        public static string ResolvePassword(string value)
        {
            return DataSourceManager.ResolvePassword(value);
        }

        public static void ResolvePasswords(Connection connection)
        {
            DataSourceManager.ResolvePasswords(connection);
        }

        public static string ResolveSensitiveOrPassword(string value)
        {
            return DataSourceManager.ResolveSensitiveOrPassword(value);
        }

        public static string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return DataSourceManager.ResolveSensitiveOrPassword(connection, value);
        }

        public static void ResolveSensitives(Connection connection)
        {
            DataSourceManager.ResolveSensitives(connection);
        }

        public static void ResolveSensitivesAndPasswords(Connection connection)
        {
            DataSourceManager.ResolveSensitives(connection);
            DataSourceManager.ResolvePasswords(connection);
        }

        public static void ResolveSensitivesAndPasswords(Connection[] connections)
        {
            foreach (var connection in connections)
            {
                ResolveSensitivesAndPasswords(connection);
            }
        }

        /// <summary>
        /// False when no entry of the current view has that ID.
        /// </summary>
        public static bool SelectConnection(string connectionId)
        {
            var connection = EngineCurrencyManager.CurrentUIEngine.FindConnection(connectionId);
            if (connection == null)
            {
                return false;
            }

            UIManager.FrmMain.SelectConnection(connection);
            return true;
        }

        public static void SelectDataSource(Guid dataSourceId)
        {
            DataSourceManager.SelectDataSource(dataSourceId);
        }

        /// <summary>
        /// Canceling keeps the current vault.
        /// </summary>
        public static Business.Entities.RepositoryEntity SelectRepository(Business.Entities.RepositoryEntity current)
        {
            var result = UIManager.ShowSelectRepository(RepositoryManager.Repositories);
            return result.Canceled ? current : result.Repository;
        }

        public static void ShowAccessRequestList()
        {
            RunDialog(new ViewTemporaryAccessRequestsWindow());
        }

        public static void ShowBackupHistory(RDMOBackupHistoryWindow.BackupHistoryMode mode)
        {
            ShowBackupRestoreWizard(mode);
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            UIManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        /// <summary>
        /// The window answers Help for a rejected attempt (an empty host): it stays open for
        /// another try.
        /// </summary>
        public static void ShowQuickConnect()
        {
            var window = new QuickConnectWindow();
            try
            {
                while ((ResponseType)window.Run() == ResponseType.Help)
                {
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The registration window; the serial it takes is checked by RegistrationManager.
        /// </summary>
        public static bool RegisterVersion()
        {
            return UIManager.ShowRegistrationOption(out _);
        }

        /// <summary>
        /// The settings window answers Accept once every page has saved into the entry; the
        /// caller keeps or saves the entry.
        /// </summary>
        public static DialogResult ShowConnectionEditor(ConnectionEditorParameters parameters)
        {
            var editor = ConnectionEditorManager.GetEditor(parameters);
            try
            {
                return (ResponseType)editor.Run() == ResponseType.Accept ? DialogResult.OK : DialogResult.Cancel;
            }
            finally
            {
                editor.Destroy();
            }
        }

        public static bool ViewBackupSubscription()
        {
            return RunDialog(new RDMOBackupSubscriptionWindow()) == ResponseType.Ok;
        }

        /// <summary>
        /// prompt opens the editor first; a canceled editor adds nothing.
        /// </summary>
        public static bool AddConnection(Connection connection, bool refresh, bool prompt)
        {
            if (connection == null)
            {
                return false;
            }

            if (prompt && ShowConnectionEditor(new ConnectionEditorParameters { Connection = connection, IsNew = true, ConnectionEditMode = ConnectionEditMode.FullEdit }) != DialogResult.OK)
            {
                return false;
            }

            ConnectionManager.AddConnection(ConnectionManager.DataSource, connection);
            if (refresh)
            {
                UIManager.RefreshView(false);
            }

            return true;
        }

        /// <summary>
        /// The sub entry is saved with its parent.
        /// </summary>
        public static bool AddSubConnection(Connection parent, Connection connection, bool refresh = true)
        {
            if (parent == null || connection == null)
            {
                return false;
            }

            var edited = parent.Clone();
            edited.AddChild(connection);
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, parent);
            if (refresh)
            {
                UIManager.RefreshView(false);
            }

            return true;
        }

        public static void AddToLocalFavorite(IConnectionSource source)
        {
            foreach (var connection in source.CurrentConnectionsWithGroups)
            {
                FavoriteManager.AddToFavorite(connection, string.Empty);
            }

            FavoriteManager.SaveFavoriteFolders();
            source.RefreshView(false);
        }

        /// <summary>
        /// The application's own log file, in the log viewer.
        /// </summary>
        public static void ApplicationLogs()
        {
            EmbeddedViewManager.OpenEmbeddedLogView();
        }

        /// <summary>
        /// A copy of the selected entry, with its own ID, becomes a local template that Add entry
        /// and Open from template offer.
        /// </summary>
        public static void SaveAsTemplate(IConnectionSource source)
        {
            if (source?.CurrentConnection == null)
            {
                return;
            }

            var template = source.CurrentConnection.Clone();
            Connection.ResetID(template);
            template.LocalTemplate = true;
            template.Template.UseInAdd = true;
            TemplateManager.AddTemplate(template);
        }

        public static void BeginRename(IConnectionSource source)
        {
            (UIManager.FrmMain as MainWindow)?.BeginRename();
        }

        public static void BrowseHelpTypingMacro()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHelp, TrackingManager.CampaignHelp);
        }

        /// <summary>
        /// The host entry chosen among the data source's hosts; null when the user cancels.
        /// </summary>
        public static Connection BrowseHosts()
        {
            return UIManager.ShowSelectEntry(EngineCurrencyManager.DataSourceEngine.Hosts ?? new Connection[0]);
        }

        public static bool CanCopySerial(Connection connection)
        {
            return connection?.DataEntry != null && !string.IsNullOrEmpty(connection.DataEntry.SoftwareSerials);
        }

        /// <summary>
        /// Canceling, or choosing the current vault, changes nothing.
        /// </summary>
        public static void ChangeCurrentRepository()
        {
            var current = RepositoryManager.Repository;
            var repository = SelectRepository(current);
            if (repository == null || repository == current)
            {
                return;
            }

            RepositoryManager.ChangeRepository(repository.ID);
            RefreshConnections(false, false, true, true);
        }

        /// <summary>
        /// The key typed in the window (none for "no master key") becomes the master key of the
        /// current XML data source, whose file is written again under it unless the data source is
        /// read-only (a Royal TS file is read, never written); it is kept in the options only when
        /// the data source does not always ask for it; false when canceled.
        /// </summary>
        public static bool ChangeMasterKey()
        {
            string masterKey;
            var window = new ChangeMasterKeyWindow();
            try
            {
                var response = (ResponseType)window.Run();
                if (response != ResponseType.Ok && response != ResponseType.Reject)
                {
                    return false;
                }

                masterKey = response == ResponseType.Ok ? window.MasterKey : string.Empty;
            }
            finally
            {
                window.Destroy();
            }

            if (ConnectionManager.DataSource is BaseXmlConnectionDataSource xmlDataSource)
            {
                var connections = xmlDataSource.GetConnections();
                xmlDataSource.MasterKey = masterKey.ToSecureString();
                xmlDataSource.MasterKeyPassword = xmlDataSource.PromptForMasterKeyPassword ? string.Empty : masterKey;
                if (!xmlDataSource.IsReadOnly)
                {
                    xmlDataSource.RestoreConnections(connections);
                }
                OptionManager.SaveOptions();
            }

            return true;
        }

        public static void CloseConnection(IConnectionSource source)
        {
            foreach (var connection in source.CurrentConnections)
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// The online account is created on its web site.
        /// </summary>
        public static void CreateRDMOAccount()
        {
            TrackingManager.OpenUrl(RDMO_URL, TrackingManager.CampaignRDMO);
        }

        /// <summary>
        /// Asks once for all the selected entries.
        /// </summary>
        public static void DeleteConnections(IConnectionSource source)
        {
            var connections = source.CurrentConnectionsWithGroups;
            if (connections == null || connections.Length == 0 || !UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToDeleteTheSelectedItems))
            {
                return;
            }

            foreach (var connection in connections)
            {
                ConnectionManager.DeleteConnection(ConnectionManager.DataSource, connection);
            }

            source.RefreshView(false);
        }

        /// <summary>
        /// The local copy of the online drive file is its offline cache.
        /// </summary>
        public static void DeleteOnlineDriveFile(BaseConnectionDataSource dataSource)
        {
            if (UIManager.ShowConfirmationMessage(string.Format(MsgResources.AreYouSureYouWantToDeleteTheCacheFile, dataSource.OfflineEngine?.OfflineFileName)))
            {
                ClearOfflineCache(dataSource, null);
            }
        }

        /// <summary>
        /// A data entry opens in its own default action unless the mode is given.
        /// </summary>
        public static void DoDataEntryOpen(Connection connection, bool useSpecifiedOpenMode = false, OpenConnectionMode openMode = OpenConnectionMode.None)
        {
            OpenConnection(connection, useSpecifiedOpenMode ? openMode : DataEntryConnectionTypeManager.GetDefaultAction(connection));
        }

        /// <summary>
        /// Where the data source settings ask for it, the user may refresh every vault at once.
        /// </summary>
        public static void DoPromptRefreshAllVaults()
        {
            if (ConnectionManager.DataSourceSettings?.PromptRefreshAllVaultsOnStartup == true && UIManager.ShowConfirmationMessage(MsgResources.DoYouWantToRefreshAllVaults))
            {
                RefreshConnections(true, false, true);
            }
        }

        /// <summary>
        /// The copy gets new IDs and the duplicate label, and is added once its editor is
        /// accepted.
        /// </summary>
        public static void DuplicateConnection(IConnectionSource source)
        {
            var connection = source?.CurrentConnectionWithGroup;
            if (connection == null)
            {
                return;
            }

            var duplicate = ConnectionManager.CloneConnection(connection, true);
            Connection.ResetID(duplicate);
            if (duplicate.ConnectionType == ConnectionType.Group)
            {
                // The new-folder editor reads a new folder's Group as its parent.
                duplicate.Group = connection.ParentGroupName;
            }

            duplicate.Name = ConnectionManager.FormatDuplicateConnectionLabel(connection.Name);
            AddConnection(duplicate, true, true);
        }

        /// <summary>
        /// An accepted edit replaces the data sources in the options and saves them; the current
        /// data source is taken again from the new list, or the first one once it was deleted.
        /// </summary>
        public static void EditDataSource()
        {
            var window = new DataSourceOptionsWindow();
            try
            {
                if ((ResponseType)window.Run() != ResponseType.Accept)
                {
                    return;
                }

                OptionManager.Options.DataSources = window.DataSources;
            }
            finally
            {
                window.Destroy();
            }

            OptionManager.SaveOptions();
            ConnectionManager.DataSource = DataSourceManager.FindDataSource(ConnectionManager.DataSource.ID) ?? DataSourceManager.DataSources[0];
            UIManager.FrmMain.RefreshDataSources();
        }

        public static bool EditMyPersonalCredentials()
        {
            return TemplateManager.EditMyPersonalCredentials();
        }

        public static bool EditMyPersonalPrivateKey()
        {
            return TemplateManager.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// A data source without root settings yet gets them on the first accepted edit.
        /// </summary>
        public static void EditRootSettings()
        {
            if (RootConnectionManager.HasRootConnection)
            {
                EditConnection(RootConnectionManager.RootConnection);
                return;
            }

            AddConnection(RootConnectionManager.CreateNoneRootConnection(), true, true);
        }

        public static void ExecuteBackup()
        {
            var engine = EngineCurrencyManager.DataSourceEngine;
            var connections = new List<Connection> { engine.RootConnection };
            connections.AddRange(engine.Connections);
            BackupManager.BackupForce(engine.DataSource, connections.ToArray(), engine.Stats.EntryCount);
        }

        /// <summary>
        /// The tool runs prepared (command line, VPN, credentials) for the entry.
        /// </summary>
        public static void ExecuteMacroScript(Connection connection, Connection sessionTool, ExecuteMacroScriptMode mode)
        {
            SessionToolManager.ProcessExecuteScriptMode(mode);
            var prepared = SessionToolManager.PrepareConnection(sessionTool, true);
            if (prepared == null)
            {
                return;
            }

            LogManager.LogMacroScriptToolExecution(connection, sessionTool);
            OpenConnection(prepared);
        }

        /// <summary>
        /// The macro entry runs for connection (the session it was set on), else on its own.
        /// </summary>
        public static void ExecuteTypingMacro(Connection macro, ExecuteMacroScriptMode mode, Connection connection = null)
        {
            if (macro != null)
            {
                ExecuteMacroScript(connection ?? macro, macro, mode);
            }
        }

        /// <summary>
        /// xml: the plain XML export, else the product's own (.rdm) file.
        /// </summary>
        public static void ExportAllConnections(bool xml)
        {
            ExportConnections(EngineCurrencyManager.DataSourceEngine.Connections, xml);
        }

        public static void ExportConnectionToRDP(IConnectionSource source)
        {
            var connection = source?.CurrentConnection;
            if (connection == null)
            {
                return;
            }

            UIManager.ShowSavePanel(new[] { "rdp" }, connection.Name + ".rdp", fileName => ImportExportManager.ExportToRDPFile(connection, fileName, OpenConnectionMode.External));
        }

        public static void ExportCurrentConnections(IConnectionSource source, bool xml)
        {
            ExportConnections(source.CurrentConnectionsWithGroups, xml);
        }

        /// <summary>
        /// Saves the document of the selected entry to a file the user names.
        /// </summary>
        public static void ExportDocumentAs(IConnectionSource source, bool tempDocumentReadOnly)
        {
            var connection = source?.CurrentConnection;
            if (connection == null)
            {
                return;
            }

            var exported = DocumentTypeManager.ExportDocumentToFile(connection, tempDocumentReadOnly);
            if (string.IsNullOrEmpty(exported))
            {
                return;
            }

            UIManager.ShowSavePanel(new[] { Path.GetExtension(exported).TrimStart('.') }, Path.GetFileName(exported), fileName => File.Copy(exported, fileName, true));
        }

        public static void ForgotRDMOPassword()
        {
            TrackingManager.OpenUrl(RDMO_URL, TrackingManager.CampaignRDMO);
        }

        /// <summary>
        /// The data source's licences, in the licences view.
        /// </summary>
        public static void ManageLicenses(bool licensesOnly = false, string licenseID = null)
        {
            RunViewDialog(UIResources.lblLicenses, new LicensesView(SecurityManager.DefaultManager));
        }

        /// <summary>
        /// The entries become sub entries of a copy of parent, which is returned (null when
        /// nothing was moved); saving them is left to the caller.
        /// </summary>
        public static Connection ParentConnections(Connection parent, Connection[] connections, bool useParentCredentials, bool useInheritedVPN)
        {
            if (parent == null || connections == null || connections.Length == 0)
            {
                return null;
            }

            var converted = parent.Clone();
            foreach (var connection in connections)
            {
                var child = connection.Clone();
                if (useParentCredentials)
                {
                    child.CredentialConnectionID = string.Empty;
                }

                if (useInheritedVPN)
                {
                    child.VPN.Mode = VPNMode.Inherited;
                }

                converted.AddChild(child);
            }

            return converted;
        }

        public static void Reconnect(Connection connection)
        {
            CloseConnection(connection);
            OpenConnection(connection);
        }

        /// <summary>
        /// Run now and then: a signed-in account asks its token again (from the token cache
        /// while it holds one).
        /// </summary>
        public static void RefreshAzureToken()
        {
            if (AzureAuthManager.Valid && AzureAuthManager.AuthResult != null)
            {
                AzureAuthManager.Authenticate(AzureAuthManager.AuthResult.UserInfo?.DisplayableId);
            }
        }

        /// <summary>
        /// Force, or resetCache, reloads from the data source instead of the cache; the main
        /// window then shows what was loaded.
        /// </summary>
        public static void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, ConnectionEngine engine = null, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            var dataSource = engine?.DataSource ?? ConnectionManager.DataSource;
            if (resetCache || mode == RefreshConnectionsMode.Force)
            {
                ConnectionManager.ResetCache(dataSource);
            }

            if (resetUserInfo)
            {
                UserManager.ResetCache();
                RoleManager.ResetCache();
                GroupInfoManager.ResetCache();
            }

            if (changingRepository)
            {
                RepositoryManager.ResetCache();
            }

            if (goonline && OfflineManager.IsOffline)
            {
                OfflineManager.GoOnline(dataSource);
            }

            // The main window loads the entries of its data source again and shows them; another
            // engine is only loaded.
            if (engine == null && UIManager.FrmMain != null)
            {
                UIManager.FrmMain.RefreshAllConnectionView(true, false);
            }
            else
            {
                ConnectionManager.RefreshConnections(engine);
            }
        }

        public static void RemoveFromLocalFavorite(IConnectionSource source)
        {
            foreach (var connection in source.CurrentConnectionsWithGroups)
            {
                FavoriteManager.RemoveFromFavorite(connection);
            }

            FavoriteManager.SaveFavoriteFolders();
            source.RefreshView(false);
        }

        /// <summary>
        /// Every entry of the group and of its sub groups takes the new name; the entry of ID
        /// ignoreID (the group entry renamed already) is left alone.
        /// </summary>
        public static void RenameGroup(string oldValue, string newValue, Guid ignoreID)
        {
            var dataSource = ConnectionManager.DataSource;
            var connections = EngineCurrencyManager.DataSourceEngine.Connections.Where(connection => connection.ID != ignoreID).ToArray();
            if (OfflineManager.IsOffline)
            {
                OfflineManager.SaveRenameToOffline(dataSource, connections, oldValue, newValue);
            }
            else
            {
                foreach (var connection in connections)
                {
                    var renamed = connection.Clone();
                    if (renamed.ReplaceGroup(oldValue, newValue))
                    {
                        // The folder's own entry takes the new last part of the path as its name,
                        // which its editor shows and saves the path from.
                        if (renamed.ConnectionType == ConnectionType.Group && string.Equals(renamed.Group, newValue, StringComparison.OrdinalIgnoreCase))
                        {
                            renamed.Name = BusinessHelper.GetFileName(newValue);
                        }

                        ConnectionManager.SaveConnection(dataSource, renamed, connection);
                    }
                }
            }

            RefreshConnections();
        }

        /// <summary>
        /// Gives back the temporary access the current user holds on the selected entry.
        /// </summary>
        public static void RevokeTemporaryAccess(IConnectionSource source)
        {
            var connection = source?.CurrentConnection;
            if (connection == null || !UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToRevokeYourTemporaryAccessRightToThisEntry))
            {
                return;
            }

            foreach (var request in TemporaryAccessManager.GetActiveAccessRequests(connection.ID, SecurityManager.UserInfoID))
            {
                TemporaryAccessManager.RevokeTemporaryAccess(request);
            }

            UIManager.ShowMessage(MsgResources.YourTemporaryAccessRightHasBeenRevoked);
            source.RefreshView(false);
        }

        /// <summary>
        /// The overview as an HTML file.
        /// </summary>
        public static void SaveAsRootDashboardOverView()
        {
            UIManager.ShowSavePanel(new[] { "html" }, "Overview.html", fileName => File.WriteAllText(fileName, RootDashboardOverviewManager.GenerateHtml()));
        }

        public static void SecurityGroupsManagement()
        {
            RunViewDialog(UIResources.lblSecurityGroups, new SecurityGroupsView(SecurityManager.DefaultManager));
        }

        /// <summary>
        /// The backup is chosen in the history, then restored by the wizard; the history that
        /// manages the backups restores the one its Restore picks the same way.
        /// </summary>
        public static void ShowBackupRestoreWizard(RDMOBackupHistoryWindow.BackupHistoryMode mode = RDMOBackupHistoryWindow.BackupHistoryMode.Restore)
        {
            Business.Entities.RDMOBackupHistory history = null;
            var window = new RDMOBackupHistoryWindow(mode);
            try
            {
                window.LoadBackupHistory(ConnectionManager.DataSource.OnlineBackupDataSourceName);
                if ((ResponseType)window.Run() == ResponseType.Ok && window.SelectedBackupHistory.Length == 1)
                {
                    history = window.SelectedBackupHistory[0];
                }
            }
            finally
            {
                window.Destroy();
            }

            if (history != null)
            {
                RunDialog(new RDMOBackupRestoreWizardWindow(history));
            }
        }

        public static void ShowForum()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteForum, TrackingManager.CampaignHelp);
        }

        public static void ShowHelp()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHelp, TrackingManager.CampaignHelp);
        }

        public static void ShowHome()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHome, TrackingManager.CampaignDefault);
        }

        /// <summary>
        /// A recorded session file is played by the program the desktop has for it.
        /// </summary>
        public static void ShowTrpPlayer(string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                UIManager.ShowOpenPanel(new[] { "trp" }, false, fileNames => ShowTrpPlayer(fileNames.FirstOrDefault()));
                return;
            }

            Process.Start("xdg-open", fileName);
        }

        /// <summary>
        /// The password ages come from the entries' password history, which the reports right
        /// opens.
        /// </summary>
        public static bool SupportPasswordAnalyzer => SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.CredentialReport);

        /// <summary>
        /// Opens the vault the entry belongs to.
        /// </summary>
        public static void SwitchConnectionRepository(Connection connection)
        {
            if (connection == null || !Guid.TryParse(connection.RepositoryID, out var repositoryID))
            {
                return;
            }

            RepositoryManager.ChangeRepository(repositoryID);
            RefreshConnections(false, false, true, true);
        }

        /// <summary>
        /// The sub entries become entries of their parent's group; the changed parents come back
        /// with them. Saving them is left to the caller.
        /// </summary>
        public static Connection[] UnParentSubConnections(Connection[] connections)
        {
            if (connections == null)
            {
                return null;
            }

            var parents = new Dictionary<Guid, Connection>();
            var converted = new List<Connection>();
            foreach (var connection in connections.Where(c => c.IsChild))
            {
                if (!parents.TryGetValue(connection.Parent.ID, out var parent))
                {
                    parent = connection.Parent.Clone();
                    parents.Add(parent.ID, parent);
                }

                var child = parent.Children.FirstOrDefault(c => c.ID == connection.ID);
                if (child == null)
                {
                    continue;
                }

                parent.RemoveChild(child);
                child.Group = parent.Group;
                converted.Add(child);
            }

            return converted.Concat(parents.Values).ToArray();
        }

        /// <summary>
        /// The file chosen replaces the document of the selected entry.
        /// </summary>
        public static void UpdateDocument(IConnectionSource source)
        {
            var connection = source?.CurrentConnection;
            if (connection == null)
            {
                return;
            }

            UIManager.ShowOpenPanel(new[] { "*" }, false, fileNames =>
            {
                if (fileNames != null && fileNames.Length > 0)
                {
                    ConnectionManager.UpdateDocument(connection, fileNames[0]);
                }
            });
        }

        /// <summary>
        /// The resolved password in a message, once the viewing is logged.
        /// </summary>
        public static void ViewPassword(Connection connection)
        {
            if (!CanViewPassword(connection))
            {
                return;
            }

            var comment = ConnectionManager.GetMessagePasswordViewed(connection);
            DataEntryConnectionTypeManager.TouchViewPassword(connection, comment);
            UIManager.ShowMessage(ConnectionTypeManager.GetHostPassword(connection));
        }

        private const string RDMO_URL = "https://cloud.vendor.example/default.aspx";

        /// <summary>
        /// Asks the export options (credentials, master key), then the file.
        /// </summary>
        private static void ExportConnections(Connection[] connections, bool xml)
        {
            if (connections == null || connections.Length == 0)
            {
                return;
            }

            bool includeCredentials;
            string masterKey;
            var window = new SelectExportModeWindow();
            try
            {
                if ((ResponseType)window.Run() != ResponseType.Ok)
                {
                    return;
                }

                includeCredentials = window.IncludeCredentials;
                masterKey = window.MasterKey;
            }
            finally
            {
                window.Destroy();
            }

            // Beside .rdm, the file's extension picks the HTML or the CSV export (a zip), both
            // protected by the master key.
            var extension = xml ? "xml" : "rdm";
            UIManager.ShowSavePanel(xml ? new[] { extension } : new[] { extension, "html", "zip" }, "Connections." + extension, fileName =>
            {
                if (xml)
                {
                    ImportExportManager.ExportConnectionToXmlFile(connections, fileName, masterKey);
                }
                else if (fileName.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                {
                    ImportExportManager.ExportConnectionToHtmlFile(connections, fileName, masterKey, includeCredentials);
                }
                else if (fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    ImportExportManager.ExportConnectionToCsvFile(connections, fileName, masterKey);
                }
                else
                {
                    ImportExportManager.ExportToRDMFile(fileName, connections, includeCredentials, true, true, string.IsNullOrEmpty(masterKey) ? null : masterKey.ToSecureString());
                }
            });
        }

        /// <summary>
        /// A view shown alone in a dialog with a Close button.
        /// </summary>
        private static void RunViewDialog(string title, Widget view)
        {
            var dialog = new Dialog(title, UIManager.GetCurrentModalWindow(), DialogFlags.Modal, UIResources.butClose, ResponseType.Close);
            dialog.SetDefaultSize(800, 600);
            dialog.ContentArea.PackStart(view, true, true, 0);
            dialog.ShowAll();
            RunDialog(dialog);
        }

        private static ResponseType RunDialog(Dialog window)
        {
            try
            {
                return (ResponseType)window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }
    }
}
