// Stand-in for CloudWebClient of Daldevel.Cloud.ApiWrapper, the maker's REST client of its cloud
// service, compiled into the program because it takes and returns the program's own entities. The
// service is not here: its data sources are those of the local "rdmo-datasources" data (see
// Stubs.LocalData: [{ "ID", "Name", "Description", "Owner", "Users": [user names] }]), each one's
// entries kept in "rdmo-entries-<ID>" and its settings in its record. The user is the one that the
// sign-in stand-in (Stubs.SignIn) tells for the client's bearer token; a data source opens to its
// owner and its users. No data source has a subscription. The Hubs of the account signed in by the
// online service's stand-in (RDMOProxy) come from its local "rdmo" data. Every other call fails
// with the WebException of an unreachable server (which the cloud data source's HandleWebException
// passes on); no licence is ever applied. Only the members the callers use.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.Cloud.ApiWrapper
{
    public class CloudWebClient
    {
        private const string DataSourcesName = "rdmo-datasources";

        private readonly string baseAddress;

        private JObject user;

        private string dataSourceID;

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
            var entries = LocalData.Read(EntriesName());
            entries.Where(e => (string)e["ID"] == connectionID).ToList().ForEach(e => e.Remove());
            LocalData.Write(EntriesName(), entries);
            return new BaseResultEntity { Result = SaveResult.Ok };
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
            return new InfoDataEntity<RDMOConnectionCacheInfo> { Result = SaveResult.Ok, Data = new RDMOConnectionCacheInfo { ConnectionCacheID = dataSourceID, IntelligentCacheID = dataSourceID, Version = EntriesVersion() } };
        }

        public string GetConnectionOverridesHash()
        {
            throw Unreachable();
        }

        public InfoDataEntity<RDMOConnections> GetConnectionsEx(byte[] version)
        {
            return new InfoDataEntity<RDMOConnections> { Result = SaveResult.Ok, Data = new RDMOConnections { Connections = LocalData.Read(EntriesName()).Select(e => e.ToObject<ConnectionInfoEntity>()).ToArray(), Version = EntriesVersion() } };
        }

        public InfoDataEntity<RDMODataSourceDetailInfo> GetDataSourceDetailInfo()
        {
            throw Unreachable();
        }

        public InfoDataEntity<DataSourceInfoEntity> GetDataSourceInfo()
        {
            // None for a sign-in to the account alone; no licence, subscription or expiration is told.
            SignedIn();
            var dataSource = dataSourceID == null ? null : DataSource();
            return new InfoDataEntity<DataSourceInfoEntity> { Result = SaveResult.Ok, Data = dataSource == null ? null : new DataSourceInfoEntity { ID = (Guid)dataSource["ID"], Name = (string)dataSource["Name"], Description = (string)dataSource["Description"], ConnectionCount = LocalData.Read(EntriesName()).Count } };
        }

        public InfoMultipleDataEntity<RDMODataSourceInfo> GetDataSources(string userName, string filter)
        {
            SignedIn();
            return new InfoMultipleDataEntity<RDMODataSourceInfo> { Data = LocalData.Read(DataSourcesName).OfType<JObject>().Where(IsMember).Select(d => new RDMODataSourceInfo { ID = (Guid)d["ID"], Name = (string)d["Name"], Description = (string)d["Description"] }).ToArray() };
        }

        public InfoDataEntity<RDMODataSourceSettings> GetDataSourceSettingsAndConnectionsEx(byte[] version)
        {
            var connections = LocalData.Read(EntriesName()).Select(e => e.ToObject<RDMOConnectionInfo>()).ToArray();
            return new InfoDataEntity<RDMODataSourceSettings> { Result = SaveResult.Ok, Data = new RDMODataSourceSettings { Settings = (string)DataSource()["Settings"], IncludeConnections = true, Connections = connections, ConnectionCacheID = dataSourceID, IntelligentCacheID = dataSourceID, Version = EntriesVersion() } };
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
            // No log is kept: adding one stays unreachable.
            SignedIn();
            return new InfoDataEntity<LogEntriesEntity> { Result = SaveResult.Ok, Data = new LogEntriesEntity() };
        }

        public InfoMultipleDataEntity<string> GetMachineNames()
        {
            throw Unreachable();
        }

        public InfoDataEntity<byte[]> GetMaxSessionVersion(string dataSourceID)
        {
            return new InfoDataEntity<byte[]> { Result = SaveResult.Ok, Data = EntriesVersion() };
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
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", DaldevelLoginCredentials?.BearerToken ?? string.Empty);
            user = Stubs.SignIn.SignInService.GetUserInfo(client);
            dataSourceID = null;
            var dataSource = LocalData.Read(DataSourcesName).OfType<JObject>().FirstOrDefault(d => string.Equals((string)d["ID"], parameters?.DataSourceID, StringComparison.OrdinalIgnoreCase));
            var login = new RDMOLoginEntity { Result = RDMOLoginResult.Ok };
            if (user == null)
            {
                login.Result = RDMOLoginResult.UserNotFound;
            }
            else if (!string.IsNullOrEmpty(parameters?.DataSourceID))
            {
                login.Result = dataSource == null ? RDMOLoginResult.DataSourceNotFound : IsMember(dataSource) ? RDMOLoginResult.Ok : RDMOLoginResult.UserNotFound;
                dataSourceID = login.Result == RDMOLoginResult.Ok ? (string)dataSource["ID"] : null;
                login.DataSourceName = (string)dataSource?["Name"];
                var owner = string.Equals((string)dataSource?["Owner"], (string)user["username"], StringComparison.OrdinalIgnoreCase);
                login.UserInfo = new RDMOUserInfo { ID = (Guid)user["sub"], Name = (string)user["username"], IsEnabled = true, HasAccessRDM = true, CanAdd = true, CanEdit = true, CanDelete = true, IsOwner = owner, IsAdministrator = owner };
            }
            return new InfoDataEntity<RDMOLoginEntity> { Result = SaveResult.Ok, Data = login };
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
            var entries = LocalData.Read(EntriesName());
            var exists = entries.Any(e => (Guid)e["ID"] == connectionInfo.ID);
            entries.Where(e => (Guid)e["ID"] == connectionInfo.ID).ToList().ForEach(e => e.Remove());
            var entry = JObject.FromObject(connectionInfo);
            // An entry is given back as it is kept (no cache action for the client to take).
            entry["IntelligentCacheAction"] = (int)IntelligentCacheAction.Noop;
            entries.Add(entry);
            LocalData.Write(EntriesName(), entries);
            return new BaseResultEntity { Result = SaveResult.Ok, Exists = exists };
        }

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
        {
            throw Unreachable();
        }

        public RDMOSaveInfo SaveConnections(ConnectionInfoEntity[] connectionInfos)
        {
            foreach (var connectionInfo in connectionInfos)
            {
                SaveConnection(connectionInfo);
            }
            return new RDMOSaveInfo { Result = SaveResult.Ok, Exists = true };
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            var dataSources = LocalData.Read(DataSourcesName);
            dataSources.OfType<JObject>().First(d => (string)d["ID"] == (string)DataSource()["ID"])["Settings"] = dataSourceSettings.Settings;
            LocalData.Write(DataSourcesName, dataSources);
            return new BaseResultEntity { Result = SaveResult.Ok };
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
        /// local "rdmo" data; a call with no account signed in is refused as the other calls are.
        /// </summary>
        public InfoMultipleDataEntity<UserService> GetHubs()
        {
            var user = Stubs.LocalData.Read("rdmo").OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Email"], DaldevelLoginCredentials?.Email, StringComparison.OrdinalIgnoreCase)) ?? throw new WebException("401 Unauthorized", WebExceptionStatus.ProtocolError);
            return new InfoMultipleDataEntity<UserService> { Data = user["Hubs"]?.ToObject<UserService[]>() ?? new UserService[0] };
        }

        public void Logout()
        {
            user = null;
            dataSourceID = null;
        }

        protected virtual void SetRequestHeaders(HttpWebRequest webRequest)
        {
            if (!string.IsNullOrEmpty(DaldevelLoginCredentials?.BearerToken))
            {
                webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + DaldevelLoginCredentials.BearerToken;
            }
        }

        private bool IsMember(JObject dataSource)
        {
            return new[] { dataSource["Owner"] }.Concat(dataSource["Users"] ?? new JArray()).Any(u => string.Equals((string)u, (string)user["username"], StringComparison.OrdinalIgnoreCase));
        }

        private void SignedIn()
        {
            if (user == null)
            {
                throw new WebException("401 Unauthorized", WebExceptionStatus.ProtocolError);
            }
        }

        /// <summary>
        /// The data source that the user signed in to; the service refuses the calls of a client
        /// that has not.
        /// </summary>
        private JObject DataSource()
        {
            SignedIn();
            return LocalData.Read(DataSourcesName).OfType<JObject>().FirstOrDefault(d => (string)d["ID"] == dataSourceID) ?? throw new WebException("401 Unauthorized", WebExceptionStatus.ProtocolError);
        }

        private string EntriesName() => "rdmo-entries-" + DataSource()["ID"];

        /// <summary>
        /// The entries' version: the time their data was last written.
        /// </summary>
        private byte[] EntriesVersion()
        {
            var file = LocalData.GetFileName(EntriesName());
            return BitConverter.GetBytes(System.IO.File.Exists(file) ? System.IO.File.GetLastWriteTimeUtc(file).Ticks : 0L);
        }

        private WebException Unreachable()
        {
            return new WebException("Unable to connect to the remote server " + baseAddress, WebExceptionStatus.ConnectFailure);
        }
    }
}
