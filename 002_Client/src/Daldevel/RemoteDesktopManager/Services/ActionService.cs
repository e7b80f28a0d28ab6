using System;
using Client;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities.Builders;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Server.ApiWrapper;
using Daldevel.Utils;
using Daldevel.Wayk;
using Daldevel.Wayk.Common;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Passes every entry action through to Managers.ActionManager or the other managers; this
    /// class holds no state of its own.
    /// </summary>
    public class ActionService : IActionService, IService
    {
        public Connection BrowseCredentials(Connection[] connections = null)
        {
            return Managers.ActionManager.BrowseCredentials(connections);
        }

        public bool CanCopyDomain(Connection currentConnection)
        {
            return Managers.ActionManager.CanCopyDomain(currentConnection);
        }

        public bool CanCopyHostName(Connection currentConnection)
        {
            return Managers.ActionManager.CanCopyHostName(currentConnection);
        }

        public bool CanCopyPassword(Connection currentConnection)
        {
            return Managers.ActionManager.CanCopyPassword(currentConnection);
        }

        public bool CanCopySerial(Connection currentConnection)
        {
            return Managers.ActionManager.CanCopySerial(currentConnection);
        }

        public bool CanCopyUserName(Connection currentConnection)
        {
            return Managers.ActionManager.CanCopyUserName(currentConnection);
        }

        /// <summary>
        /// Always returns false, whatever the connection, so callers that check it never offer
        /// editing through this service.
        /// </summary>
        public bool CanEdit(Connection connection)
        {
            return false;
        }

        public bool CanViewPassword(Connection currentConnection)
        {
            return Managers.ActionManager.CanViewPassword(currentConnection);
        }

        public bool ChangeMasterKey()
        {
            return Managers.ActionManager.ChangeMasterKey();
        }

        public void CheckInAutomaticallyOnClose(Connection connection)
        {
            Managers.ActionManager.CheckInAutomaticallyOnClose(connection);
        }

        public void CheckOut(Connection connection)
        {
            Managers.ActionManager.CheckOut(connection);
        }

        /// <summary>
        /// The second argument to ClearOfflineCache is always passed as null from here.
        /// </summary>
        public void ClearOfflineCache(BaseConnectionDataSource baseConnectionDataSource)
        {
            Managers.ActionManager.ClearOfflineCache(baseConnectionDataSource, null);
        }

        public void CreateRDMOAccount()
        {
            Managers.ActionManager.CreateRDMOAccount();
        }

        /// <summary>
        /// Goes to OfflineManager, not ActionManager, unlike the cache clearing above.
        /// </summary>
        public void DiagnoseOfflineCache(BaseConnectionDataSource baseConnectionDataSource)
        {
            Managers.OfflineManager.DiagnoseOfflineCache(baseConnectionDataSource);
        }

        /// <summary>
        /// Wraps the arguments in a ConnectionEditorParameters object; the defaults open the editor
        /// for an existing entry, with the sidebar, in basic mode.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowConnectionEditor(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode connectionEditmode = ConnectionEditMode.Basic)
        {
            return Managers.ActionManager.ShowConnectionEditor(new ConnectionEditorParameters
            {
                Connection = connection,
                IsNew = isNew,
                ShowSidebar = showSidebar,
                ConnectionEditMode = connectionEditmode
            });
        }

        public bool EditConnection(Connection connection, object editParameter = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default)
        {
            return Managers.ActionManager.EditConnection(connection, editParameter, destination);
        }

        /// <summary>
        /// Goes to TemplateManager, not ActionManager.
        /// </summary>
        public void EditMyPersonalCredentials()
        {
            Managers.TemplateManager.EditMyPersonalCredentials();
        }

        public void EditMyPersonalPrivateKey()
        {
            Managers.ActionManager.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
        }

        public void ManageLicenses(bool licensesOnly = false, string licenseID = null)
        {
            Managers.ActionManager.ManageLicenses(licensesOnly, licenseID);
        }

        public ConnectionResult OpenConnection(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
            return Managers.ActionManager.OpenConnection(currentConnection, openConnectionMode);
        }

        /// <summary>
        /// The last argument to OpenConnections is always false from here and cannot be set by
        /// callers.
        /// </summary>
        public ConnectionResult OpenConnections(Connection[] currentConnections, OpenConnectionMode openConnectionMode, IConnectionSource source)
        {
            return Managers.ActionManager.OpenConnections(currentConnections, openConnectionMode, source, false);
        }

        public void RefreshAzureToken()
        {
            Managers.ActionManager.RefreshAzureToken();
        }

        public void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, ConnectionEngine engine = null, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            Managers.ActionManager.RefreshConnections(resetCache, resetUserInfo, goonline, changingRepository, engine, mode);
        }

        public void RefreshDashboard()
        {
            Managers.ActionManager.RefreshDashboard();
        }

        /// <summary>
        /// The treeList argument is not passed on; only the old name, the new name and ignoreID
        /// reach RenameGroup.
        /// </summary>
        public void RenameGroup(ITreeList treeList, string oldValue, string newValue, Guid ignoreID)
        {
            Managers.ActionManager.RenameGroup(oldValue, newValue, ignoreID);
        }

        public string ResolvePassword(string value)
        {
            return Managers.ActionManager.ResolvePassword(value);
        }

        public void ResolvePasswords(Connection connectionToResolve)
        {
            Managers.ActionManager.ResolvePasswords(connectionToResolve);
        }

        public string ResolveSensitiveOrPassword(string value)
        {
            return Managers.ActionManager.ResolveSensitiveOrPassword(value);
        }

        public void ResolveSensitivesAndPasswords(Connection connectionToResolve)
        {
            Managers.ActionManager.ResolveSensitivesAndPasswords(connectionToResolve);
        }

        /// <summary>
        /// Array overload of the single-connection version above.
        /// </summary>
        public void ResolveSensitivesAndPasswords(Connection[] connections)
        {
            Managers.ActionManager.ResolveSensitivesAndPasswords(connections);
        }

        public string ResolveSensitiveOrPassword(Connection connectionToResolve, string value)
        {
            return Managers.ActionManager.ResolveSensitiveOrPassword(connectionToResolve, value);
        }

        public void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            Managers.ActionManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        public void ViewPassword(Connection currentConnection)
        {
            Managers.ActionManager.ViewPassword(currentConnection);
        }
    }
}
