/*
 * Implements IActionService by forwarding each call to a static manager, almost always
 * ActionManager. Arguments are passed through unchanged, and results are returned as received.
 * There are a few departures from that pattern. EditMyPersonalCredentials calls TemplateManager
 * and DiagnoseOfflineCache calls OfflineManager. CanEdit answers false without consulting any
 * manager, and ExecuteEntry does nothing. Several calls also drop or fix an argument: RenameGroup
 * drops its tree list, ClearOfflineCache passes null, and OpenConnections passes false.
 */
using System;
using Client;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Server.ApiWrapper;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Passes every entry action through to ActionManager or the other managers; this
    /// class holds no state of its own.
    /// </summary>
    public class ActionService : IActionService, IService
    {
        /// <summary>
        /// connections defaults to null and reaches ActionManager as null; how an empty selection
        /// is handled is decided there.
        /// </summary>
        public Connection BrowseCredentials(Connection[] connections = null)
        {
            return ActionManager.BrowseCredentials(connections);
        }

        public bool CanCopyDomain(Connection currentConnection)
        {
            return ActionManager.CanCopyDomain(currentConnection);
        }

        public bool CanCopyHostName(Connection currentConnection)
        {
            return ActionManager.CanCopyHostName(currentConnection);
        }

        public bool CanCopyPassword(Connection currentConnection)
        {
            return ActionManager.CanCopyPassword(currentConnection);
        }

        public bool CanCopySerial(Connection currentConnection)
        {
            return ActionManager.CanCopySerial(currentConnection);
        }

        public bool CanCopyUserName(Connection currentConnection)
        {
            return ActionManager.CanCopyUserName(currentConnection);
        }

        /// <summary>
        /// Returns false for every connection, including null, without calling ActionManager, so
        /// this service never reports an entry as editable.
        /// </summary>
        public bool CanEdit(Connection connection)
        {
            return false;
        }

        public bool CanViewPassword(Connection currentConnection)
        {
            return ActionManager.CanViewPassword(currentConnection);
        }

        public bool ChangeMasterKey()
        {
            return ActionManager.ChangeMasterKey();
        }

        public void CheckInAutomaticallyOnClose(Connection connection)
        {
            ActionManager.CheckInAutomaticallyOnClose(connection);
        }

        public void CheckOut(Connection connection)
        {
            ActionManager.CheckOut(connection);
        }

        /// <summary>
        /// The second argument is fixed to null because this signature only accepts the data
        /// source.
        /// </summary>
        public void ClearOfflineCache(BaseConnectionDataSource baseConnectionDataSource)
        {
            ActionManager.ClearOfflineCache(baseConnectionDataSource, null);
        }

        public void CreateRDMOAccount()
        {
            ActionManager.CreateRDMOAccount();
        }

        /// <summary>
        /// Goes to OfflineManager rather than ActionManager, unlike ClearOfflineCache just above.
        /// </summary>
        public void DiagnoseOfflineCache(BaseConnectionDataSource baseConnectionDataSource)
        {
            OfflineManager.DiagnoseOfflineCache(baseConnectionDataSource);
        }

        /// <summary>
        /// Packs the four arguments into one ConnectionEditorParameters object. For example,
        /// ShowConnectionEditor(c) sends Connection c, IsNew false, ShowSidebar true and
        /// ConnectionEditMode.Basic.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowConnectionEditor(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode connectionEditmode = ConnectionEditMode.Basic)
        {
            return ActionManager.ShowConnectionEditor(new ConnectionEditorParameters
            {
                Connection = connection,
                IsNew = isNew,
                ShowSidebar = showSidebar,
                ConnectionEditMode = connectionEditmode
            });
        }

        /// <summary>
        /// editParameter defaults to null and destination to
        /// ConnectionDataSourceDestination.Default; both are forwarded as given.
        /// </summary>
        public bool EditConnection(Connection connection, object editParameter = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default)
        {
            return ActionManager.EditConnection(connection, editParameter, destination);
        }

        /// <summary>
        /// Personal credentials go through TemplateManager, while the personal private key below
        /// goes through ActionManager.
        /// </summary>
        public void EditMyPersonalCredentials()
        {
            TemplateManager.EditMyPersonalCredentials();
        }

        public void EditMyPersonalPrivateKey()
        {
            ActionManager.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// The body is empty, so this call opens nothing and returns immediately; OpenConnection
        /// below is the member that forwards an open request.
        /// </summary>
        public void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
        }

        public void ManageLicenses(bool licensesOnly = false, string licenseID = null)
        {
            ActionManager.ManageLicenses(licensesOnly, licenseID);
        }

        public ConnectionResult OpenConnection(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
            return ActionManager.OpenConnection(currentConnection, openConnectionMode);
        }

        public ConnectionResult OpenConnections(Connection[] currentConnections, OpenConnectionMode openConnectionMode, IConnectionSource source)
        {
            // The fourth argument is fixed to false; this signature offers no way for callers to
            // set it.
            return ActionManager.OpenConnections(currentConnections, openConnectionMode, source, false);
        }

        public void RefreshAzureToken()
        {
            ActionManager.RefreshAzureToken();
        }

        /// <summary>
        /// All six flags are forwarded in the same order. With no arguments the call keeps the
        /// cache and user info, goes online, is not a repository change, has no engine and uses
        /// Normal mode.
        /// </summary>
        public void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, ConnectionEngine engine = null, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            ActionManager.RefreshConnections(resetCache, resetUserInfo, goonline, changingRepository, engine, mode);
        }

        public void RefreshDashboard()
        {
            ActionManager.RefreshDashboard();
        }

        /// <summary>
        /// treeList is not passed on; only the old name, the new name and ignoreID reach
        /// ActionManager.
        /// </summary>
        public void RenameGroup(ITreeList treeList, string oldValue, string newValue, Guid ignoreID)
        {
            ActionManager.RenameGroup(oldValue, newValue, ignoreID);
        }

        /// <summary>
        /// The string overloads return the resolved text. The Connection overloads below return
        /// void, so they hand nothing back through this service.
        /// </summary>
        public string ResolvePassword(string value)
        {
            return ActionManager.ResolvePassword(value);
        }

        public void ResolvePasswords(Connection connectionToResolve)
        {
            ActionManager.ResolvePasswords(connectionToResolve);
        }

        public string ResolveSensitiveOrPassword(string value)
        {
            return ActionManager.ResolveSensitiveOrPassword(value);
        }

        public void ResolveSensitivesAndPasswords(Connection connectionToResolve)
        {
            ActionManager.ResolveSensitivesAndPasswords(connectionToResolve);
        }

        /// <summary>
        /// The whole array is forwarded in one call rather than being looped over here, so any
        /// per-connection handling happens in ActionManager.
        /// </summary>
        public void ResolveSensitivesAndPasswords(Connection[] connections)
        {
            ActionManager.ResolveSensitivesAndPasswords(connections);
        }

        /// <summary>
        /// This overload takes both a connection and a value and returns a string. The connection
        /// is forwarded alongside the value, unlike the single-argument string overload.
        /// </summary>
        public string ResolveSensitiveOrPassword(Connection connectionToResolve, string value)
        {
            return ActionManager.ResolveSensitiveOrPassword(connectionToResolve, value);
        }

        public void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            ActionManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        public void ViewPassword(Connection currentConnection)
        {
            ActionManager.ViewPassword(currentConnection);
        }

        /// <summary>
        /// nameof yields the text "ActionService" and follows the class name if it is renamed.
        /// </summary>
        public string ServiceName => nameof(ActionService);

        /// <summary>
        /// refresh and prompt are required here and forwarded in order; the returned bool is
        /// ActionManager's.
        /// </summary>
        public bool AddConnection(Connection connection, bool refresh, bool prompt)
        {
            return ActionManager.AddConnection(connection, refresh, prompt);
        }

        public bool AddSubConnection(Connection parent, Connection connection, bool refresh)
        {
            return ActionManager.AddSubConnection(parent, connection, refresh);
        }

        public void BrowseHelpTypingMacro()
        {
            ActionManager.BrowseHelpTypingMacro();
        }

        public void CheckIn(Connection connection, bool isAutomaticCheckIn)
        {
            ActionManager.CheckIn(connection, isAutomaticCheckIn);
        }

        public void DeleteOnlineDriveFile(BaseConnectionDataSource baseConnectionDataSource)
        {
            ActionManager.DeleteOnlineDriveFile(baseConnectionDataSource);
        }

        /// <summary>
        /// By default useSpecifiedOpenMode is false and openMode is None; both are forwarded
        /// unchanged.
        /// </summary>
        public void DoDataEntryOpen(Connection currentConnection, bool useSpecifiedOpenMode = false, OpenConnectionMode openMode = OpenConnectionMode.None)
        {
            ActionManager.DoDataEntryOpen(currentConnection, useSpecifiedOpenMode, openMode);
        }

        public void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode)
        {
            ActionManager.ExecuteMacroScript(currentConnection, sessionTool, mode);
        }

        public void ExecuteTypingMacro(Connection currentConnection, ExecuteMacroScriptMode mode, Connection connection = null)
        {
            // The optional connection is passed last, after mode, matching this method's own
            // parameter order.
            ActionManager.ExecuteTypingMacro(currentConnection, mode, connection);
        }

        public void ForgotRDMOPassword()
        {
            ActionManager.ForgotRDMOPassword();
        }

        /// <summary>
        /// Both flags are forwarded as given; the returned Connection is whatever ActionManager
        /// produces.
        /// </summary>
        public Connection ParentConnections(Connection parent, Connection[] connections, bool useParentCredentials, bool useInheritedVPN)
        {
            return ActionManager.ParentConnections(parent, connections, useParentCredentials, useInheritedVPN);
        }

        public void Reconnect(Connection connection)
        {
            ActionManager.Reconnect(connection);
        }

        public bool RegisterVersion()
        {
            return ActionManager.RegisterVersion();
        }

        public bool SelectConnection(string connectionId)
        {
            return ActionManager.SelectConnection(connectionId);
        }

        public void SelectDataSource(Guid dataSourceId)
        {
            ActionManager.SelectDataSource(dataSourceId);
        }

        /// <summary>
        /// The currently selected repository goes in, and the choice ActionManager returns comes
        /// back unchanged.
        /// </summary>
        public Business.Entities.RepositoryEntity SelectRepository(Business.Entities.RepositoryEntity current)
        {
            return ActionManager.SelectRepository(current);
        }

        public void ShowTrpPlayer(string fileName = null)
        {
            // fileName defaults to null and is forwarded as null when omitted.
            ActionManager.ShowTrpPlayer(fileName);
        }

        public void SwitchConnectionRepository(Connection currentConnection)
        {
            ActionManager.SwitchConnectionRepository(currentConnection);
        }

        public Connection[] UnParentSubConnections(Connection[] connections)
        {
            // Returns ActionManager's array directly, with no copy made here.
            return ActionManager.UnParentSubConnections(connections);
        }

        public bool ViewBackupSubscription()
        {
            return ActionManager.ViewBackupSubscription();
        }
    }
}
