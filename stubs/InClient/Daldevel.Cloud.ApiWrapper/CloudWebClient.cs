// Stand-in for CloudWebClient of Daldevel.Cloud.ApiWrapper, the maker's REST client of its cloud
// service, compiled into the program because it takes and returns the program's own entities. The
// service is not here: the Hubs of the account signed in by the online service's stand-in
// (RDMOProxy) come from its local "rdmo" data; each other call fails with the WebException of an
// unreachable server (which the cloud data source's HandleWebException passes on); nothing is
// invented and no licence is ever applied. Only the members the callers use.
using System;
using System.Linq;
using System.Net;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json.Linq;

namespace Daldevel.Cloud.ApiWrapper
{
    public class CloudWebClient
    {
        private readonly string baseAddress;

        public CloudWebClient(string baseAddress, DaldevelAuthenticationContext authenticationContext)
        {
            this.baseAddress = baseAddress;
            AuthenticationContext = authenticationContext;
        }

        public event Func<string> OnRefreshToken;

        public DaldevelAuthenticationContext AuthenticationContext { get; }

        public DaldevelLoginCredentials DaldevelLoginCredentials { get; set; } = new DaldevelLoginCredentials();

        public bool UserCanceled { get; set; }

        public BaseResultEntity AddLogEntry(LogEntryEntity logEntry)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMOApplyLicenseResult> ApplyLicense(string key)
        {
            throw Unreachable();
        }

        public BaseResultEntity ChangeSecurityProvider(ConnectionInfoEntity[] connectionInfos, DataSourceSettingsEntity dataSourceSettings)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteAttachment(AttachmentItem attachmentItem)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteConnection(string connectionID)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteGroupInfo(Guid groupInfoID)
        {
            throw Unreachable();
        }

        public SaveInfoEntity DeleteHistory(Guid? connectionID, int? historyID, DateTime? modifiedDate)
        {
            throw Unreachable();
        }

        public BaseResultEntity DeleteUserInfo(Guid userInfoID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> GetAttachmentDocument(string connectionID, string attachmentID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<AttachmentItem> GetAttachments(string connectionID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMOConnectionCacheInfo> GetConnectionCacheIDAndVersion(string dataSourceID)
        {
            throw Unreachable();
        }

        public string GetConnectionOverridesHash()
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMOConnections> GetConnectionsEx(byte[] version)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMODataSourceDetailInfo> GetDataSourceDetailInfo()
        {
            throw Unreachable();
        }

        public InfoDataEntity<DataSourceInfoEntity> GetDataSourceInfo()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<RDMODataSourceInfo> GetDataSources(string userName, string filter)
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMODataSourceSettings> GetDataSourceSettingsAndConnectionsEx(byte[] version)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetEmbeddedAttachment(string connectionID, string privateAttachmentType)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfos()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfosByUserInfoId(Guid userInfoID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetGroupNames()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistory(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoDataEntity<string> GetHistoryData(Guid connectionID, int historyID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistoryDeleted()
        {
            throw Unreachable();
        }

        public InfoDataEntity<LogEntriesEntity> GetLogEntries(LogFilterEntity filter)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetMachineNames()
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> GetMaxSessionVersion(string dataSourceID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnectionInfo(Guid connectionID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnections()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<AttachmentItem> GetPrivateAttachments(string connectionID, PrivateAttachmentType privateAttachmentType)
        {
            throw Unreachable();
        }

        public InfoDataEntity<UserEntity> GetUser(Guid userID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<Guid> GetUserGroupInfos(Guid userInfoID)
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<string> GetUserNames()
        {
            throw Unreachable();
        }

        public InfoMultipleDataEntity<UserEntity> GetUsers()
        {
            throw Unreachable();
        }

        public InfoDataEntity<bool> IsMaximumUserReached()
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMOLoginEntity> Login(RDMOLoginParameters parameters)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveAttachment(AttachmentItem attachmentItem)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveAttachmentDocument(string connectionID, string attachmentID, byte[] data)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveConnection(ConnectionInfoEntity connectionInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
        {
            throw Unreachable();
        }

        public RDMOSaveInfo SaveConnections(ConnectionInfoEntity[] connectionInfos)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveGroupInfo(string originalName, RDMOGroupInfo groupInfo)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveUser(UserEntity user)
        {
            throw Unreachable();
        }

        public BaseResultEntity SaveUserSettings(string userSettings)
        {
            throw Unreachable();
        }

        public SaveInfoEntity TruncateHistory(DateTime date)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateLogEntry3(LogEntryEntity logEntry)
        {
            throw Unreachable();
        }

        public BaseResultEntity UpdateLogEntry4(Guid logEntryID, DateTime endDateTime, string closePrompt)
        {
            throw Unreachable();
        }

        /// <summary>
        /// The Hubs of the signed-in account: the "Hubs" ([{ "Name", "Url" }]) of its user in the
        /// local "rdmo" data.
        /// </summary>
        public InfoMultipleDataEntity<UserService> GetHubs()
        {
            var user = Stubs.LocalData.Read("rdmo").OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Email"], DaldevelLoginCredentials?.Email, StringComparison.OrdinalIgnoreCase)) ?? throw Unreachable();
            return new InfoMultipleDataEntity<UserService> { Data = user["Hubs"]?.ToObject<UserService[]>() ?? new UserService[0] };
        }

        public void Logout()
        {
            throw Unreachable();
        }

        protected virtual void SetRequestHeaders(HttpWebRequest webRequest)
        {
            if (!string.IsNullOrEmpty(DaldevelLoginCredentials?.BearerToken))
            {
                webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + DaldevelLoginCredentials.BearerToken;
            }
        }

        private WebException Unreachable()
        {
            return new WebException("Unable to connect to the remote server " + baseAddress, WebExceptionStatus.ConnectFailure);
        }
    }
}
