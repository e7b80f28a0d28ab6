// Stand-in for RDMSWebClient of Daldevel.Server.ApiWrapper, the maker's REST client of its own
// server (the DVLS web API). It is compiled into the program because it takes and returns the
// program's own entities. The server is not here: the calls of signing in and of the entries are
// answered in-process from local data (see Stubs.LocalData): the users in "rdms"
// ([{ "ID", "UserName", "Password", "IsAdministrator", and the rights of a user's security as
// "CanAdd", "CanEdit", "CanDelete"... }], a wrong password is refused) and the entries of the server at the
// data source's address (its port) in "rdms-entries-<port>", whose credential entries the password
// server's calls (credential tree, credential details) read, its session log in "rdms-logs-<port>",
// the user groups in "rdms-groups" ([{ "ID", "Name", "Users": [user IDs] }]), the data source's settings
// that GetData hands with the entries (its permissions: [{ "Permissions": [{ "Right", "Override", "Roles" }] }])
// in "rdms-settings-<port>" (SaveDataSourceSettings writes them there), the user list from "rdms", and the data source's information (name and entry count, no licence) and their cache version from them. Every other call fails with the
// WebException of an unreachable server, which RDMSWebApiClient handles like any lost connection;
// no licence call ever succeeds. Only the members the callers use.
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Server.ApiWrapper.Models;
using Daldevel.Server.ApiWrapper.Models.Gateway;
using Daldevel.Server.ApiWrapper.Models.Pam.Dto;
using Daldevel.Server.Models;
using Daldevel.Server.Pam.Dto;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.Server.ApiWrapper
{
    public class RDMSWebClient
    {
        private const string Name = "rdms";

        private readonly string baseAddress;

        public RDMSWebClient(string baseAddress, int timeout, string application, string version, string platform)
        {
            this.baseAddress = baseAddress;
        }

        private static RepositoryEntity Repository => new RepositoryEntity { Name = "Default" };

        /// <summary>
        /// A server whose vault list holds the default vault itself (database version 318 on).
        /// </summary>
        private static WebServerInfo ServerInformation => new WebServerInfo { DatabaseVersion = 318 };

        private JObject signedIn;

        private const string GroupsName = Name + "-groups";

        private string LogsName => Name + "-logs-" + new Uri(baseAddress).Port;

        private string EntriesName => Name + "-entries-" + new Uri(baseAddress).Port;

        private string SettingsName => Name + "-settings-" + new Uri(baseAddress).Port;

        // The cache of the entries is named by an id drawn from their data's name.
        private string EntriesCacheID => new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(EntriesName))).ToString();

        public string BearerToken { get; set; }

        public X509Certificate2 ClientCertificate { get; set; }

        public ClientCertificateOption ClientCertificateOption { get; set; }

        public bool ProfilerEnabled { get; set; }

        public bool UseWindowsAuthentication { get; set; }

        public bool UserCanceled { get; set; }

        public BaseResultEntity AddLogEntry(ConnectionLogEntity logEntry)
        {
            var logs = LocalData.Read(LogsName);
            logEntry.LoggedUserName = (string)signedIn["UserName"];
            logs.Add(JObject.FromObject(logEntry));
            LocalData.Write(LogsName, logs);
            return new BaseResultEntity { Result = SaveResult.Success };
        }

        public BaseResultEntity AddUser(UserEntity user, string password)
        {
            throw Unreachable();
        }

        public BaseResultEntity ApproveAccessRequest(Guid id, string message, string username, DateTime? expirationDate)
        {
            throw Unreachable();
        }

        public void BackupNow()
        {
            throw Unreachable();
        }

        public BaseResultEntity ChangePassword(Guid changePasswordID, string newPassword)
        {
            throw Unreachable();
        }

        public BaseResultEntity ChangePassword(string oldPassword, string newPassword)
        {
            throw Unreachable();
        }

        public InfoDataEntity<GatewayHealth> CheckGatewayHealth(Guid gatewayId)
        {
            throw Unreachable();
        }

        public BaseResultEntity CheckIn(Guid connectionID)
        {
            throw Unreachable();
        }

        public BaseResultEntity CheckOut(Guid connectionID, string comment, DateTime? expirationDate)
        {
            throw Unreachable();
        }

        public InfoDataEntity<PamCheckout> CheckoutPamCredential(PamCheckout checkout)
        {
            throw Unreachable();
        }

        public InfoDataEntity<ConnectionHandbookPage> CreateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> CreatePasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteAttachment(AttachmentItem attachment)
        {
            throw Unreachable();
        }

        public DeleteInfoEntity DeleteConnection(string connectionID)
        {
            var entries = LocalData.Read(EntriesName);
            entries.Where(e => (string)e["ID"] == connectionID).ToList().ForEach(e => e.Remove());
            LocalData.Write(EntriesName, entries);
            return new DeleteInfoEntity { Result = SaveResult.Success };
        }

        public DeleteInfoEntity DeleteConnectionHandbookHistory(string historyID)
        {
            throw Unreachable();
        }

        public DeleteInfoEntity DeleteConnectionHandbookPage(Guid pageID)
        {
            throw Unreachable();
        }

        public DeleteInfoEntity DeleteDataSourceSettingHistory(int historyId)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteGroupInfo(Guid securityGroupId)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteGroupInfoHistory(int historyID)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeletePasswordConfiguration(PasswordConfiguration configuration)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteRoleInfo(Guid id)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteUserInfo(Guid id)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteUserInfoHistory(int historyID)
        {
            throw Unreachable();
        }

        public BaseResultEntity DenyAccessRequest(Guid id, string message, string username)
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> DownloadAttachmentDocument(Guid attachmentID, CancellationToken? cancellationToken = default)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RecordingFileModel> DownloadRecording(Guid recordingId)
        {
            throw Unreachable();
        }

        public SaveInfoEntity EntriesDeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RemoteCommandBatchResult> ExecuteBatchRemoteCommands(RemoteCommandBatchInput input)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RemoteCommandResult> ExecuteRemoteCommand(string commandName, RemoteCommandInput input)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string[]> GenerateAlternateBackupCodes()
        {
            throw Unreachable();
        }

        public InfoDataEntity<TokenContainer> GenerateGatewayToken(Guid connectionId)
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> GenerateSendAlternateEmailValidationCode()
        {
            throw Unreachable();
        }

        public InfoDataEntity<AccessRequestEntity> GetAccessRequest(string id)
        {
            throw Unreachable();
        }

        public InfoDataEntity<AccountInfoEntity> GetAccountInfo()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<PamCheckout> GetActivePendingPamCheckouts()
        {
            // No checkout is kept: checking one out stays unreachable.
            return new InfoMultipleDataEntity<PamCheckout> { Result = SaveResult.Success, Data = new PamCheckout[0] };
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetAdministrationLogs(LogAdministrationFilter logFilter)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<AccessRequestEntity> GetAllAccessRequests()
        {
            // No access request is kept: asking for one stays unreachable.
            return new InfoMultipleDataEntity<AccessRequestEntity> { Result = SaveResult.Success, Data = new AccessRequestEntity[0] };
        }

        public InfoMultipleDataEntity<ConnectionStateInformation> GetAllConnectionStates()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<AttachmentItem> GetAttachments(string connectionID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<AuthAnvilSettingsEntity> GetAuthAnvilSettings()
        {
            throw Unreachable();
        }

        public InfoDataEntity<BackupJobEntity> GetBackupJob()
        {
            throw Unreachable();
        }

        public InfoDataEntity<TwoFactorEntity> GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            throw Unreachable();
        }

        public InfoDataEntity<CacheValues> GetCacheValues(string repositoryID)
        {
            return new InfoDataEntity<CacheValues> { Result = SaveResult.Success, Data = new CacheValues { ConnectionCacheID = EntriesCacheID, IntelligentCacheID = EntriesCacheID, Version = EntriesVersion() } };
        }

        public InfoDataEntity<ConnectionStateInformationDetail> GetCheckOut(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<ConnectionInfoEntity> GetConnectionFromHistory(Guid connectionID, int historyID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHandbookPage> GetConnectionHandbookPages(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHandbookPageHistory> GetConnectionHandbookPagesHistory(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionLastUsageEntity> GetConnectionLastUsageLog()
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetConnectionOverridesHash()
        {
            // No entry overrides are kept.
            return new InfoDataEntity<string> { Result = SaveResult.Success, Data = string.Empty };
        }

        public InfoMultipleDataEntity<ConnectionType> GetConnectionTypes(Guid[] repositoryIDs)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionInfoEntity> GetConnectionsWithMultiVaultFilter(Guid[] repositoryIDs, MultiVaultSearchItemParameters searchParameters)
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> GetCredentialEntryDetails(Guid connectionId)
        {
            var connection = Entries().FirstOrDefault(c => c.ID == connectionId);
            if (connection == null)
            {
                return new InfoDataEntity<byte[]> { Result = SaveResult.Error };
            }
            var details = new CredentialEntryDetails { UserName = connection.Credentials.UserName, Domain = connection.Credentials.Domain, Password = connection.Credentials.Password };
            return new InfoDataEntity<byte[]> { Result = SaveResult.Success, Data = SerializationManager.SaveObjectToBytes(details) };
        }

        /// <summary>
        /// The repository's credential entries under its root: a user name and password entry's type
        /// is named "Credential", others by their credential type.
        /// </summary>
        public InfoDataEntity<EntrySummary> GetCredentialTree(Guid repositoryId)
        {
            var credentials = Entries().Where(c => c.ConnectionType == ConnectionType.Credential).Select(c => new EntrySummary
            {
                Id = c.ID,
                Name = c.Name,
                ConnectionType = c.ConnectionType,
                ConnectionSubType = string.Empty,
                MasterSubType = c.Credentials.CredentialType == CredentialResolverConnectionType.Default ? nameof(CredentialResolverConnectionType.Credential) : c.Credentials.CredentialType.ToString()
            });
            var root = new EntrySummary { Id = repositoryId, Name = Repository.Name, ConnectionType = ConnectionType.Group, Children = credentials.OrderBy(c => c.Name).ToArray() };
            return new InfoDataEntity<EntrySummary> { Result = SaveResult.Success, Data = root };
        }

        public InfoDataEntity<UserEntity> GetCurrentUser(LoginParameters parameters)
        {
            return new InfoDataEntity<UserEntity> { Result = SaveResult.Success, Data = SignedInUser() };
        }

        public InfoDataEntity<CustomUserPasswordPolicy> GetCustomUserPasswordPolicy()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<GatewaySummary> GetDaldevelGateways()
        {
            throw Unreachable();
        }

        public InfoDataEntity<DataSourceSettingsEntity> GetData(DataOptionsEntity options)
        {
            var connections = LocalData.Read(EntriesName).Select(e => e.ToObject<ConnectionInfoEntity>()).ToArray();
            var settings = LocalData.Read(SettingsName).Select(d => SerializationManager.SaveObjectToString(d.ToObject<DataSourceSettings>())).FirstOrDefault();
            return new InfoDataEntity<DataSourceSettingsEntity> { Result = SaveResult.Success, Data = new DataSourceSettingsEntity { Connections = connections, IncludeConnections = true, Repository = Repository, Settings = settings, ConnectionCacheID = EntriesCacheID, IntelligentCacheID = EntriesCacheID, Version = EntriesVersion() } };
        }

        /// <summary>
        /// The data source's name (the server's address) and its entry count; the stand-in holds
        /// no licence, so no licence, trial or expiration is told.
        /// </summary>
        public InfoDataEntity<DataSourceInfoEntity> GetDataSourceInfo()
        {
            return new InfoDataEntity<DataSourceInfoEntity> { Result = SaveResult.Success, Data = new DataSourceInfoEntity { Name = new Uri(baseAddress).Authority, ConnectionCount = LocalData.Read(EntriesName).Count } };
        }

        public InfoDataEntity<DataSourcePermissionModel> GetDataSourcePermissions()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<DataSourceSettingHistoryEntity> GetDataSourceSettingHistories()
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetDataSourceSettingHistoryData(int historyData)
        {
            throw Unreachable();
        }

        public InfoDataEntity<DataSourceSettings> GetDataSourceSettings(bool forEdit)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<BackupLogEntity> GetDatabaseBackupLogs(string backupLogId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<DuoDevice> GetDuoDevices(string username)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<DuoDevice> GetDuoDevicesFromBody(string username)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetEmbeddedAttachment(string connectionID, string privateAttachmentType)
        {
            throw Unreachable();
        }

        public InfoDataEntity<TwoFactorInfo> GetEncrypted2FAInfo(Guid userSecurityEntityID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> GetForcePublicIPValidation()
        {
            return new InfoDataEntity<bool> { Result = SaveResult.Success };
        }

        public InfoMultipleDataEntity<GroupInfoHistoryEntity> GetGroupInfoHistories(Guid groupInfoID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetGroupInfoHistoryData(int historyID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfos()
        {
            return new InfoMultipleDataEntity<GroupInfoEntity> { Result = SaveResult.Success, Data = LocalData.Read(GroupsName).Select(g => g.ToObject<GroupInfoEntity>()).ToArray() };
        }

        /// <summary>
        /// The groups whose "Users" name the user's ID.
        /// </summary>
        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfos(Guid userInfoId)
        {
            var groups = LocalData.Read(GroupsName).Where(g => g["Users"] != null && g["Users"].Any(u => (Guid)u == userInfoId));
            return new InfoMultipleDataEntity<GroupInfoEntity> { Result = SaveResult.Success, Data = groups.Select(g => g.ToObject<GroupInfoEntity>()).ToArray() };
        }

        public InfoMultipleDataEntity<string> GetGroupNames()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHandbookPage> GetHandbookPagesWithDataFilter(string filter)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistory(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistoryDeleted(Guid repositoryID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<ConnectionStateInformationDetail> GetLockEdit(Guid connectionID)
        {
            throw Unreachable();
        }

        /// <summary>
        /// The log of the server's sessions, of the entry and the time frame (by their start) that the filter names.
        /// </summary>
        public InfoMultipleDataEntity<ConnectionLogEntity> GetLogEntries(LogFilterEntity logFilter)
        {
            var logs = LocalData.Read(LogsName).Select(l => l.ToObject<ConnectionLogEntity>()).Where(l => (logFilter.ConnectionId == null || l.ConnectionID == logFilter.ConnectionId)
                && (logFilter.StartDate == null || l.StartDateTime >= logFilter.StartDate) && (logFilter.EndDate == null || l.StartDateTime <= logFilter.EndDate));
            return new InfoMultipleDataEntity<ConnectionLogEntity> { Result = SaveResult.Success, Data = logs.OrderByDescending(l => l.StartDateTime).ToArray() };
        }

        public InfoMultipleDataEntity<LogMessageEntity> GetLogMessages(LogServerFilter filter)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetLogProfilers()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<LoginAttemptEntity> GetLoginAttempt(LoginAttemptFilterEntity filter)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetMachineNames()
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> GetMaxSessionVersion(string repositoryID)
        {
            return new InfoDataEntity<byte[]> { Result = SaveResult.Success, Data = EntriesVersion() };
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnectionInfo(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnections()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnectionsAllVaults()
        {
            throw Unreachable();
        }

        public InfoDataEntity<BrokeringTreeItem> GetPamBrokeringTree()
        {
            throw Unreachable();
        }

        public InfoDataEntity<PamCredentialForBrokering> GetPamCredentialsForBrokeringById(Guid credentialPamID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<EntryNextAction.EntryNextAction> GetPamNextAction(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<System.Security.SecureString> GetPamPassword(Guid credentialPamID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<AttachmentItem> GetPrivateAttachments(string connectionID, string privateAttachmentType)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RepositoryEntity> GetRepositories()
        {
            return new InfoMultipleDataEntity<RepositoryEntity> { Result = SaveResult.Success, Data = new[] { Repository } };
        }

        public InfoDataEntity<RepositoryEntity> GetRepository(Guid repositoryID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetRepositoryName(Guid repositoryID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RepositoryAssignmentEntity> GetRepositoryRoles(Guid repositoryId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RepositoryAssignmentEntity> GetRepositoryUsers(Guid repositoryId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RoleAssignment> GetRoleAssignments(Guid roleId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RoleEntity> GetRoles()
        {
            // The stand-in keeps no roles: its users are given the vault themselves.
            return new InfoMultipleDataEntity<RoleEntity> { Result = SaveResult.Success, Data = new RoleEntity[0] };
        }

        public InfoMultipleDataEntity<RoleBaseReference> GetRolesBasic()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<SecurityGroupAssignment> GetSecurityGroupAssignments(Guid securityGroupId)
        {
            throw Unreachable();
        }

        public InfoDataEntity<ServerDiagnostic> GetServerDiagnostic()
        {
            throw Unreachable();
        }

        public InfoDataEntity<WebServerInfo> GetServerInformation()
        {
            return new InfoDataEntity<WebServerInfo> { Result = SaveResult.Success, Data = ServerInformation };
        }

        public InfoDataEntity<string> GetServerTime(Guid check)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<byte[]> GetServerVersions()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<TodoEntity> GetTodoData(RDMSTodoFilter todoFilter)
        {
            throw Unreachable();
        }

        public InfoDataEntity<int> GetTwoFactorEmailInterval()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<TwoFactorAuthenticationType> GetTwoFactorSupportedType()
        {
            throw Unreachable();
        }

        public InfoDataEntity<UserEntity> GetUser(Guid userId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<Guid> GetUserGroupInfos(Guid userInfoId)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<UserInfoHistoryEntity> GetUserInfoHistories(Guid userInfoID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetUserInfoHistoryData(int historyID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetUserNames()
        {
            throw Unreachable();
        }

        public InfoDataEntity<UserRoamingSettingModel> GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            // No user settings are kept.
            return new InfoDataEntity<UserRoamingSettingModel> { Result = SaveResult.Success };
        }

        public InfoMultipleDataEntity<UserInfoTemplate> GetUserTemplates()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<UserEntity> GetUsers()
        {
            return new InfoMultipleDataEntity<UserEntity> { Result = SaveResult.Success, Data = LocalData.Read(Name).OfType<JObject>().Select(ToUser).ToArray() };
        }

        public InfoMultipleDataEntity<UserListItem> GetUsersList()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetUsersLocked()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<Guid> GetUsersWithSubscription()
        {
            throw Unreachable();
        }

        public void InvalidateCacheElement(ServerCacheElement cacheElement)
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> IsRepositoryEmpty(Guid repositoryID)
        {
            throw Unreachable();
        }

        public BaseResultEntity LockAccessRequest(Guid id)
        {
            throw Unreachable();
        }

        public BaseResultEntity LockEdit(Guid connectionID)
        {
            throw Unreachable();
        }

        public void LogOut()
        {
            // The stand-in keeps no session.
        }

        public InfoDataEntity<LoginEntity> LoginWithPartial(string userName, LoginParameters parameters, CancellationToken? cancellationToken = default)
        {
            var user = LocalData.Read(Name).OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["UserName"], userName, StringComparison.OrdinalIgnoreCase) && (string)u["Password"] == parameters.Password);
            if (user == null)
            {
                return new InfoDataEntity<LoginEntity> { Result = SaveResult.Error, Data = new LoginEntity { Result = ServerLoginResult.InvalidUserNameOrPassword } };
            }
            signedIn = user;
            return new InfoDataEntity<LoginEntity> { Result = SaveResult.Success, Data = new LoginEntity { Result = ServerLoginResult.Success, SessionKey = Guid.NewGuid().ToString("N"), ServerInfo = ServerInformation, ServerVersion = "2024.1.0.0", UserEntity = SignedInUser() } };
        }

        public BaseResultEntity MarkAsClosed(Guid connectionID)
        {
            throw Unreachable();
        }

        public BaseResultEntity MarkAsClosedRunnings(Guid connectionID)
        {
            throw Unreachable();
        }

        public SaveResult PamCheckin(Guid userInfoID, Guid pamCredentialID)
        {
            throw Unreachable();
        }

        public BaseResultEntity ReleaseLockEdit(Guid connectionID)
        {
            throw Unreachable();
        }

        public SaveInfoEntity ResetPassword(UserEntity user, string newPassword)
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> SafeNetValidation(string accountName, string passCode)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveAccessRequest(AccessRequestEntity accessRequest)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveAccount(UserProfileModel accountInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveAttachment(AttachmentItem attachment, CancellationToken? cancellationToken = default)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveBackupJob(BackupJobEntity backupJob)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveConnection(ConnectionInfoEntity connection)
        {
            var entries = LocalData.Read(EntriesName);
            var exists = entries.Any(e => (Guid)e["ID"] == connection.ID);
            entries.Where(e => (Guid)e["ID"] == connection.ID).ToList().ForEach(e => e.Remove());
            entries.Add(JObject.FromObject(connection));
            LocalData.Write(EntriesName, entries);
            return new BaseResultEntity { Result = SaveResult.Success, Exists = exists };
        }

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveConnections(ConnectionInfoEntity[] connectionInfos)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveDataSourcePermissions(DataSourcePermissionModel model)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            LocalData.Write(SettingsName, new JArray(JObject.FromObject(SerializationManager.LoadObjectFromString<DataSourceSettings>(dataSourceSettings.Settings))));
            return new BaseResultEntity { Result = SaveResult.Success };
        }

        public BaseResultEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveLicenseUsers(LicenseAssignmentEntity[] licenseAssigment)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveLicenses(DataSourceLicense[] licenses)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveRepository(RepositoryEntity repository)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveRepositoryRoles(Guid repositoryId, RepositoryAssignmentEntity[] rolesAssigment)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveRepositoryUsers(Guid repositoryId, RepositoryAssignmentEntity[] usersAssigment)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveRole(RoleEntity role, SaveRoleElement saveElement)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveRoleAssignments(Guid roleId, RoleAssignment[] assignments)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveSecurityGroupAssignments(Guid securityGroupId, SecurityGroupAssignment[] assigments)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveTodo(TodoEntity todo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveTwoFactorInfo(TwoFactorInfo twoFactorInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveUser(UserEntity user, SaveUserElement saveElement)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveUserRoamingSetting(UserRoamingSettingModel roamingSetting)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveUserSettings(string xml)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHandbookPage> SearchHandbookPages(string filter)
        {
            throw Unreachable();
        }

        public BaseResultEntity SendValidationCodeEmail()
        {
            throw Unreachable();
        }

        public BaseResultEntity SendValidationCodeEmail(string receipient, string secretKey)
        {
            throw Unreachable();
        }

        public BaseResultEntity SendValidationCodeEmail(Guid userID, string receipient, string secretKey)
        {
            throw Unreachable();
        }

        public InfoDataEntity<Message> SendValidationCodeSms()
        {
            throw Unreachable();
        }

        public InfoDataEntity<Message> SendValidationCodeSms(string receipient, string secretKey)
        {
            throw Unreachable();
        }

        public InfoDataEntity<Message> SendValidationCodeSms(Guid userID, string receipient, string secretKey)
        {
            throw Unreachable();
        }

        public BaseResultEntity SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ServerUserType> SupportedServerUserTypes()
        {
            throw Unreachable();
        }

        public BaseResultEntity UnlockAccessRequest(Guid id)
        {
            throw Unreachable();
        }

        public BaseResultEntity UnlockUsers(string[] users)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
        {
            throw Unreachable();
        }

        public InfoDataEntity<ConnectionHandbookPage> UpdateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateConnectionHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateLogEntry(ConnectionLogEntity logEntry)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateLogEntryEnd(UpdateLogEntryEntity logEntry)
        {
            var logs = LocalData.Read(LogsName);
            foreach (var log in logs.Where(l => string.Equals((string)l["ID"], logEntry.ResultID, StringComparison.OrdinalIgnoreCase)))
            {
                log["EndDateTime"] = logEntry.DateTime;
                log["CloseMode"] = logEntry.CloseMode;
                log["ClosePrompt"] = logEntry.ClosePrompt;
            }
            LocalData.Write(LogsName, logs);
            return new BaseResultEntity { Result = SaveResult.Success };
        }

        public BaseResultEntity UpdatePasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateUserName(UserEntity user)
        {
            throw Unreachable();
        }

        public BaseResultEntity UploadAttachmentDocument(Guid attachmentID, byte[] data, CancellationToken? cancellationToken = default)
        {
            throw Unreachable();
        }

        public SaveInfoEntity Validate2fa(TwoFactorInfo twoFactorInfo)
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> ValidateToken()
        {
            throw Unreachable();
        }

        /// <summary>
        /// The server's entries, read from their data as the program stores it (entries are not
        /// encrypted by the data source's default provider).
        /// </summary>
        private Connection[] Entries()
        {
            return LocalData.Read(EntriesName).Select(e => SerializationManager.LoadObjectFromString<Connection>((string)e["Data"])).Where(c => c != null).ToArray();
        }

        /// <summary>
        /// The entries' version: the time their data was last written.
        /// </summary>
        private byte[] EntriesVersion()
        {
            var file = LocalData.GetFileName(EntriesName);
            return BitConverter.GetBytes(System.IO.File.Exists(file) ? System.IO.File.GetLastWriteTimeUtc(file).Ticks : 0L);
        }

        private UserEntity SignedInUser() => ToUser(signedIn);

        private static UserEntity ToUser(JObject user)
        {
            var id = Guid.Parse((string)user["ID"] ?? Guid.Empty.ToString());
            var security = user.ToObject<UserSecurityEntity>();
            security.Name = (string)user["UserName"];
            security.SaveRepositories(new[] { new Daldevel.RemoteDesktopManager.Business.Repository(Repository.ID) });
            return new UserEntity(new UserAccountEntity { ID = id }, security, new UserProfileEntity { ID = id });
        }

        private WebException Unreachable()
        {
            return new WebException("Unable to connect to the remote server " + baseAddress, WebExceptionStatus.ConnectFailure);
        }
    }

    public enum ClientCertificateAuthentication
    {
        Disabled,
        Enabled
    }
}
