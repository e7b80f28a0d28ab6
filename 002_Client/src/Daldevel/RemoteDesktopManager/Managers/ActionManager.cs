using System;
using System.Linq;
using Client.Windows;
using Client.Windows.TemporaryAccess;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;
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

        public static bool CanCopyPassword(Connection connection)
        {
            return CanViewPassword(connection) && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostPassword(connection, false));
        }

        public static bool CanCopyUrl(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetUrl(connection));
        }

        public static bool CanCopyUserName(Connection connection)
        {
            return connection != null && !string.IsNullOrEmpty(ConnectionTypeManager.GetHostUserName(connection, false));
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
                expirationDate = window.ExpirationMinutes > 0 ? DateTime.UtcNow.AddMinutes(window.ExpirationMinutes) : (DateTime?)null;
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
        /// Edits the selected entry of the source.
        /// </summary>
        public static bool EditConnection(IConnectionSource source)
        {
            return source?.CurrentConnection != null && EditConnection(source.CurrentConnection);
        }

        /// <summary>
        /// The editor works on a copy; only an accepted edit is saved, with the entry as it was
        /// as the original.
        /// </summary>
        public static bool EditConnection(Connection connection, object editParameter = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default)
        {
            var edited = connection.Clone();
            if (ShowConnectionEditor(new ConnectionEditorParameters { Connection = edited, ConnectionEditMode = ConnectionEditMode.FullEdit }) != DialogResult.OK)
            {
                return false;
            }

            ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, connection, destination);
            return true;
        }

        /// <summary>
        /// Executing an entry opens it in the given mode (embedded, external, or its view for a
        /// data entry).
        /// </summary>
        public static void ExecuteEntry(Connection connection, OpenConnectionMode mode)
        {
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

        public static void QuitApplication()
        {
            ApplicationManager.Exit();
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
            RunDialog(new RDMOBackupHistoryWindow(mode));
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            UIManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        public static void ShowQuickConnect()
        {
            RunDialog(new QuickConnectWindow());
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
