/*
 * Declares the action contract behind the application's commands. It covers adding, editing and
 * opening connections, check-in and check-out, permission checks before copying or viewing,
 * password and sensitive-value resolution, and refresh, account, license and repository actions.
 * Most members take a Connection and return nothing, a bool, a DialogResult from
 * System.Windows.Forms or a ConnectionResult, so callers learn the outcome only through those
 * values. Many members carry optional parameters, and C# compiles their defaults into each calling
 * site. Changing a default here therefore reaches a caller only after that caller is rebuilt.
 */
using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Client;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IActionService : IService
    {
        /// <summary>
        /// Both flags are required positional bools, and swapping refresh and prompt at a call site
        /// still compiles.
        /// </summary>
        bool AddConnection(Connection connection, bool refresh, bool prompt);
        bool AddSubConnection(Connection parent, Connection connection, bool refresh);
        /// <summary>
        /// The array defaults to null, so BrowseCredentials() is a legal call; the result is a
        /// single Connection whatever the array holds.
        /// </summary>
        Connection BrowseCredentials(Connection[] connections = null);
        void BrowseHelpTypingMacro();
        /// <summary>
        /// The five CanCopy queries and CanViewPassword share one shape: one connection in, a bool
        /// out, with no reason given when the answer is false.
        /// </summary>
        bool CanCopyDomain(Connection currentConnection);
        bool CanCopyHostName(Connection currentConnection);
        bool CanCopyPassword(Connection currentConnection);
        bool CanCopySerial(Connection currentConnection);
        bool CanCopyUserName(Connection currentConnection);
        bool CanEdit(Connection connection);
        bool CanViewPassword(Connection currentConnection);
        bool ChangeMasterKey();
        /// <summary>
        /// Only CheckIn carries the isAutomaticCheckIn flag; CheckInAutomaticallyOnClose and
        /// CheckOut take the connection alone.
        /// </summary>
        void CheckIn(Connection connection, bool isAutomaticCheckIn);
        void CheckInAutomaticallyOnClose(Connection connection);
        void CheckOut(Connection connection);
        void ClearOfflineCache(BaseConnectionDataSource baseConnectionDataSource);
        void CreateRDMOAccount();
        void DeleteOnlineDriveFile(BaseConnectionDataSource baseConnectionDataSource);
        void DiagnoseOfflineCache(BaseConnectionDataSource baseConnectionDataSource);
        /// <summary>
        /// With one argument, ShowConnectionEditor(c) passes isNew false, showSidebar true and
        /// ConnectionEditMode.None.
        /// </summary>
        DialogResult ShowConnectionEditor(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode connectionEditmode = ConnectionEditMode.None);
        /// <summary>
        /// editParameter is typed object and defaults to null, so any value compiles here;
        /// destination defaults to ConnectionDataSourceDestination.DataSource.
        /// </summary>
        bool EditConnection(Connection connection, object editParameter = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.DataSource);
        void EditMyPersonalCredentials();
        void EditMyPersonalPrivateKey();
        void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode);
        void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode);
        void ExecuteTypingMacro(Connection currentConnection, ExecuteMacroScriptMode mode, Connection connection = null);
        void ForgotRDMOPassword();
        void ManageLicenses(bool licensesOnly = false, string licenseID = null);
        /// <summary>
        /// The single-connection form defaults the mode to OpenConnectionMode.Default, while
        /// OpenConnections needs the mode and an IConnectionSource spelled out.
        /// </summary>
        ConnectionResult OpenConnection(Connection currentConnection, OpenConnectionMode openConnectionMode = OpenConnectionMode.Default);
        ConnectionResult OpenConnections(Connection[] currentConnections, OpenConnectionMode openConnectionMode, IConnectionSource source);
        Connection ParentConnections(Connection parent, Connection[] connections, bool useParentCredentials, bool useInheritedVPN);
        void Reconnect(Connection connection);
        void RefreshAzureToken();
        /// <summary>
        /// All six parameters are optional and positional: RefreshConnections(true) sets only
        /// resetCache, leaving resetUserInfo false, goonline true, changingRepository false and
        /// engine null. To change only the mode, pass a named argument such as mode:
        /// RefreshConnectionsMode.Normal; otherwise every earlier default must be repeated.
        /// </summary>
        void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, ConnectionEngine engine = null, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal);
        void RefreshDashboard();
        bool RegisterVersion();
        void ResolvePasswords(Connection connectionToResolve);
        /// <summary>
        /// ResolvePassword and both ResolveSensitiveOrPassword overloads return a string, and one
        /// of those overloads also takes a Connection. The void ResolvePasswords and
        /// ResolveSensitivesAndPasswords overloads take one connection or an array and return
        /// nothing.
        /// </summary>
        string ResolvePassword(string value);
        string ResolveSensitiveOrPassword(string value);
        string ResolveSensitiveOrPassword(Connection connectionToResolve, string value);
        void ResolveSensitivesAndPasswords(Connection connectionToResolve);
        void ResolveSensitivesAndPasswords(Connection[] connections);
        bool SelectConnection(string connectionId);
        void SelectDataSource(Guid dataSourceId);
        void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear);
        void SwitchConnectionRepository(Connection currentConnection);
        Connection[] UnParentSubConnections(Connection[] connections);
        bool ViewBackupSubscription();
        void ViewPassword(Connection currentConnection);

        /// <summary>
        /// Both trailing parameters default independently, so passing only an openMode still leaves
        /// useSpecifiedOpenMode false.
        /// </summary>
        void DoDataEntryOpen(Connection currentConnection, bool useSpecifiedOpenMode = false, OpenConnectionMode openMode = OpenConnectionMode.None);
        void RenameGroup(ITreeList treeList, string oldValue, string newValue, Guid ignoreID);
        /// <summary>
        /// Business.Entities is resolved relative to the enclosing namespace, because no using
        /// directive brings it in.
        /// </summary>
        Business.Entities.RepositoryEntity SelectRepository(Business.Entities.RepositoryEntity current);
        void ShowTrpPlayer(string fileName = null);
    }
}
