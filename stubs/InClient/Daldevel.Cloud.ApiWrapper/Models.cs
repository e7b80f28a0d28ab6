// Part of the stand-in for CloudWebClient (Daldevel.Cloud.ApiWrapper, the maker's cloud service
// client; the service is not here): the objects its calls take and give, with the members the
// callers use. The ones the program's files name stand in Daldevel.RemoteDesktopManager.Business.Entities,
// where those files look for them; the reply shapes only read through var stand in
// Daldevel.Cloud.ApiWrapper.Models.
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// An entry as the cloud service holds it: the entry record, under the service's name.
    /// </summary>
    public class RDMOConnectionInfo : ConnectionInfoEntity
    {
        public ConnectionInfoEntity ToConnectionInfoEntity()
        {
            return this;
        }
    }

    public class RDMODataSourceInfo
    {
        public string Description { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public SubscriptionProductType SubscriptionType { get; set; }
    }

    public class RDMODataSourceSettings
    {
        public bool AllowAttachments { get; set; }

        public bool? AllowClipboardPassword { get; set; }

        public string AllowConnectionLogs { get; set; }

        public bool AllowConnectionStates { get; set; }

        public bool AllowCredentialRepositoryInPrivateVault { get; set; }

        public string AllowDatasourceDomainVariable { get; set; }

        public string AllowDatasourcePasswordVariable { get; set; }

        public string AllowDatasourceUsernameVariable { get; set; }

        public bool AllowLocalSpecificSettings { get; set; }

        public bool AllowLogCommentsEditing { get; set; }

        public bool AllowOfflineCaching { get; set; }

        public string AllowOfflineEdit { get; set; }

        public bool AllowOfflineMode { get; set; }

        public bool AllowRevealPassword { get; set; }

        public string AllowRightsPropagationByRole { get; set; }

        public bool AllowSendKeyPassword { get; set; }

        public bool AllowShortcuts { get; set; }

        public bool AllowUserSpecificSettings { get; set; }

        public DefaultBoolean AutoLockOnIdle { get; set; }

        public DefaultBoolean AutoLockOnMinimize { get; set; }

        public int AutoLockTimeOut { get; set; }

        public bool CheckMinimalVersion { get; set; }

        public string ConnectionUnsafePassword { get; set; }

        public string DBID { get; set; }

        public bool DisableAutoUpdate { get; set; }

        public bool DisableDataSourcePassword { get; set; }

        public bool DisableDragAndDrop { get; set; }

        public bool DisableLocalPassword { get; set; }

        public bool DisablePasswordVariable { get; set; }

        public bool DisablePrivateVault { get; set; }

        public bool DisableRdmAgentAndJump { get; set; }

        public bool DisableSharedFavorites { get; set; }

        public bool DisableSharedPassword { get; set; }

        public string DisableToolPassword { get; set; }

        public string DisableUserSpecificSettingsPassword { get; set; }

        public bool EnableConnectionAfterExpiration { get; set; }

        public bool EnableSynchronizationByNonAdministrators { get; set; }

        public string[] ExcludedTypes { get; set; }

        public bool ForceApplicationPasswordWindows { get; set; }

        public bool HideRegistration { get; set; }

        public string JumpSerial { get; set; }

        public int OfflineModeExpiration { get; set; }

        public string PasswordClipboard { get; set; }

        public string PasswordHistory { get; set; }

        public PromptForOfflinePassword PromptForOfflinePassword { get; set; }

        public string RDMInstallerPath { get; set; }

        public string RDMMinimalVersion { get; set; }

        public bool ResolveCredentialsInOverview { get; set; }

        public SessionRecordingType SSHSessionRecordingType { get; set; }

        public string SecurityProviderName { get; set; }

        public string SecurityProviderSettings { get; set; }

        public string Serial { get; set; }

        public string Settings { get; set; }

        public string SystemMessage { get; set; }

        public bool UseLegacySecurity { get; set; }

        public RDMOConnectionInfo[] Connections { get; set; }

        public string ConnectionCacheID { get; set; }

        public bool IncludeConnections { get; set; }

        public string IntelligentCacheID { get; set; }

        public byte[] Version { get; set; }
    }

    public class RDMOGroupInfo
    {
        public string Description { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }
    }

    public class RDMOLoginParameters
    {
        public string DataSourceID { get; set; }
    }

    public class RDMOUserInfo
    {
        public bool CanAdd { get; set; }

        public bool CanDelete { get; set; }

        public bool CanEdit { get; set; }

        public string ConnectionOverrides { get; set; }

        public string CustomSecurity { get; set; }

        public string FullName { get; set; }

        public bool HasAccessLauncher { get; set; }

        public bool HasAccessRDM { get; set; }

        public bool HasAccessWeb { get; set; }

        public bool HasAccessWebLogin { get; set; }

        public Guid ID { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsOwner { get; set; }

        public string Name { get; set; }
    }

    public class LogEntriesEntity
    {
        public string Data { get; set; }
    }
}

namespace Daldevel.Cloud.ApiWrapper.Models
{
    public class InfoDataEntity<T> : BaseResultEntity
    {
        public T Data { get; set; }
    }

    public class RDMOConnectionCacheInfo
    {
        public string ConnectionCacheID { get; set; }

        public string IntelligentCacheID { get; set; }

        public byte[] Version { get; set; }
    }

    public class RDMOConnections
    {
        public ConnectionInfoEntity[] Connections { get; set; }

        public byte[] Version { get; set; }
    }

    public class RDMODataSourceDetailInfo
    {
        public bool IsAdministrator { get; set; }

        public bool IsOwner { get; set; }
    }

    public class RDMOSaveInfo
    {
        public string ErrorMessage { get; set; }

        public bool? Exists { get; set; }

        public SaveResult Result { get; set; }
    }
}
