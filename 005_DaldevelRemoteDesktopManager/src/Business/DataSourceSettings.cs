using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Interfaces;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of a data source that hold for all its users: what is allowed, policies, templates.
    /// </summary>
    public class DataSourceSettings : IPermissionsProvider
    {
        public AddEntryMode AddEntryMode { get; set; }

        public bool AllowAccessAndroidRDM { get; set; } = true;

        public bool AllowAccessIOSRDM { get; set; } = true;

        public bool AllowAccessLinuxRDM { get; set; } = true;

        public bool AllowAccessMacRDM { get; set; } = true;

        public bool AllowAccessWindowsRDM { get; set; } = true;

        public bool AllowAttachments { get; set; }

        public bool? AllowClipboardPassword { get; set; }

        public string AllowConnectionLogs { get; set; }

        public bool AllowConnectionStates { get; set; }

        public bool AllowCredentialRepositoryInPrivateVault { get; set; }

        public bool AllowDatabaseCleanUp { get; set; }

        public string AllowDatasourceDomainVariable { get; set; }

        public string AllowDatasourcePasswordVariable { get; set; }

        public string AllowDatasourceUsernameVariable { get; set; }

        public bool AllowLocalPasswordTemplates { get; set; } = true;

        public bool AllowLocalSpecificSettings { get; set; }

        public bool AllowLocalTemplates { get; set; }

        public bool AllowLogCommentsEditing { get; set; }

        public bool AllowMacroScriptToolUsageFromPrivateVault { get; set; }

        public bool AllowOfflineCaching { get; set; }

        public string AllowOfflineEdit { get; set; }

        public bool AllowOfflineMode { get; set; }

        public bool AllowRevealPassword { get; set; } = true;

        public string AllowRightsPropagationByRole { get; set; }

        public bool AllowSendKeyPassword { get; set; }

        public bool AllowSharedTemplates { get; set; }

        public bool AllowShortcuts { get; set; }

        public DefaultBoolean AllowSubConnection { get; set; }

        public bool AllowUserSpecificSettings { get; set; }

        public bool AllowVirtualGroups { get; set; }

        public int AutoCheckInAfter { get; set; }

        public DefaultBoolean AutoLockAutomaticallyReconnectOnActivity { get; set; }

        public DefaultBoolean AutoLockGoOfflineIfAvailable { get; set; }

        public DefaultBoolean AutoLockOnGoOffline { get; set; }

        public DefaultBoolean AutoLockOnIdle { get; set; }

        public DefaultBoolean AutoLockOnMinimize { get; set; }

        public DefaultBoolean AutoLockOnStandby { get; set; }

        public DefaultBoolean AutoLockOnWindowsLock { get; set; }

        public int AutoLockTimeOut { get; set; }

        public double AutomaticallyCloseSessionAfter { get; set; }

        public bool CheckMaximalVersion { get; set; }

        public bool CheckMaximalVersionLinux { get; set; }

        public bool CheckMaximalVersionMac { get; set; }

        public bool CheckMinimalVersion { get; set; }

        public bool CheckMinimalVersionLinux { get; set; }

        public bool CheckMinimalVersionMac { get; set; }

        public int CommentMinimumLength { get; set; }

        public string ConnectionCacheID { get; set; }

        public string ConnectionUnsafePassword { get; set; }

        public int CustomUserPasswordMinimumLength { get; set; }

        public int CustomUserPasswordMinimumLowercase { get; set; }

        public int CustomUserPasswordMinimumNumeric { get; set; }

        public int CustomUserPasswordMinimumSymbols { get; set; }

        public int CustomUserPasswordMinimumUppercase { get; set; }

        public PasswordPwnedUsage CustomUserPasswordPwnedUsage { get; set; }

        public string CustomUserPasswordTemplateID { get; set; }

        public PasswordComplexityTemplateUsage CustomUserPasswordTemplateUsage { get; set; }

        public string DBID { get; set; }

        public DataSourceVariable[] DataSourceVariables { get; set; }

        public string DefaultHtmlWelcomePage { get; set; }

        public string DefaultPasswordTemplate { get; set; }

        public string DefaultTags { get; set; }

        public string DefaultTemplatePath { get; set; }

        public TwoFactorAuthenticationType DefaultTwoFactorAuthentication { get; set; }

        public VaultRootLabel DefaultVaultRootLabel { get; set; }

        public bool DisableAutoUpdate { get; set; }

        public bool DisableAutoUpdateLinux { get; set; }

        public bool DisableAutoUpdateMac { get; set; }

        public bool DisableDataSourcePassword { get; set; }

        public bool DisableDefaultTemplatesEditing { get; set; }

        public bool DisableDragAndDrop { get; set; }

        public bool DisableLocalFavorites { get; set; }

        public bool DisableLocalPassword { get; set; }

        public bool DisablePasswordVariable { get; set; }

        public bool DisablePrivateVault { get; set; }

        public bool DisableQuickConnect { get; set; }

        public bool DisableRdmAgentAndJump { get; set; }

        public bool DisableSharedFavorites { get; set; }

        public bool DisableSharedPassword { get; set; }

        public bool DisableStackTrace { get; set; }

        public string DisableToolPassword { get; set; }

        public string DisableUserSpecificSettingsPassword { get; set; }

        public bool DisableWebsiteCredentialAutoFillAfterDelay { get; set; }

        public bool EnableConnectionAfterExpiration { get; set; }

        public bool EnableSynchronizationByNonAdministrators { get; set; }

        public string[] ExcludedTypes { get; set; }

        public long FileSizeAboluteMaxBytes { get; set; }

        public bool FlagAsClosedAutomatically { get; set; }

        public int FlagAsClosedAutomaticallyDays { get; set; }

        public ForbiddenPasswordUsage ForbiddenPasswordUsage { get; set; }

        public string[] ForbiddenPasswords { get; set; } = new string[0];

        public bool ForbiddenPasswordsCaseSensitive { get; set; }

        public string ForbiddenPasswordsVerificationMode { get; set; }

        public bool ForceApplicationGoogleAuthentification { get; set; }

        public bool ForceApplicationPasswordWindows { get; set; }

        public bool ForceDataSourceTwoFactor { get; set; }

        public bool ForceDefaultHtmlWelcomePage { get; set; }

        public bool ForceDefaultPasswordTemplate { get; set; }

        public bool HidePortInRDP { get; set; }

        public bool HideRegistration { get; set; }

        public bool IncludePrivateVaultLogs { get; set; }

        public string[] InstalledAddOns { get; set; }

        public string IntelligentCacheID { get; set; }

        public bool IsAutoCheckIn { get; set; }

        public bool IsAutomaticCloseSessionAfter { get; set; }

        public bool IsLockedDownByDefault { get; set; }

        public string JumpSerial { get; set; }

        public DataSourceLicense[] Licenses { get; set; } = new DataSourceLicense[0];

        public bool LoadCredentialsInSessions { get; set; }

        public bool LoadSessionToolInSessions { get; set; }

        public long MaxFileSizeByte { get; set; }

        public int MaxFileSizeMByte { get; set; }

        public string MaximalLinuxVersionMessage { get; set; }

        public string MaximalMacVersionMessage { get; set; }

        public string MaximalVersionMessage { get; set; }

        public string MinimalLinuxVersionMessage { get; set; }

        public string MinimalMacVersionMessage { get; set; }

        public string MinimalVersionMessage { get; set; }

        public OfflineMode OfflineMode { get; set; } = OfflineMode.All;

        public int OfflineModeExpiration { get; set; }

        public string PasswordClipboard { get; set; }

        public PasswordComplexityUsage PasswordComplexityUsage { get; set; }

        public List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; } = new List<PasswordConfiguration>();

        public string PasswordHistory { get; set; }

        public PasswordPwnedUsage PasswordPwnedUsage { get; set; }

        public PasswordStrengthCalculator PasswordStrengthMethod { get; set; }

        public DataSourcePermission[] Permissions { get; set; }

        public PromptForOfflinePassword PromptForOfflinePassword { get; set; }

        public bool PromptForTwoFactorBeforeGoingOffline { get; set; }

        public bool PromptRefreshAllVaultsOnStartup { get; set; }

        public string RDMInstallerPath { get; set; }

        public string RDMInstallerPathLinux { get; set; }

        public string RDMInstallerPathMac { get; set; }

        public string RDMMaximalVersion { get; set; }

        public string RDMMaximalVersionLinux { get; set; }

        public string RDMMaximalVersionMac { get; set; }

        public string RDMMinimalVersion { get; set; }

        public string RDMMinimalVersionLinux { get; set; }

        public string RDMMinimalVersionMac { get; set; }

        public SessionRecordingStorageType RecordingStorageType { get; set; }

        public bool ResolveCredentialsInOverview { get; set; }

        public SessionRecordingType SSHSessionRecordingType { get; set; }

        public string SecurityProviderName { get; set; }

        public string SecurityProviderSettings { get; set; }

        public int SelectedDayOfWeek { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public TimeZoneInfo SelectedTimeZone { get; set; } = TimeZoneInfo.Local;

        /// <summary>
        /// The time zone as the settings keep it: its ID.
        /// </summary>
        public string SelectedTimeZoneID
        {
            get => SelectedTimeZone?.Id;
            set => SelectedTimeZone = string.IsNullOrEmpty(value) ? null : TimeZoneInfo.FindSystemTimeZoneById(value);
        }

        public string Serial { get; set; }

        public SerializationMode SerializationMode { get; set; }

        public string SystemMessage { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; }

        public bool UseLegacySecurity { get; set; }

        public UserInfoTemplate[] UserTemplatesArray { get; set; } = new UserInfoTemplate[0];

        public PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right)
        {
            var permission = Permissions?.FirstOrDefault(p => p.Right == right);
            return new PermissionDataSourceSecurityRoleInfo(right)
            {
                Override = permission?.Override ?? default(SecurityRoleOverride),
                Roles = permission?.Roles ?? new string[0]
            };
        }

        public DataSourceSettings Clone()
        {
            return (DataSourceSettings)MemberwiseClone();
        }

        /// <summary>
        /// Keeps the permission of one right, in place of the one kept for it before.
        /// </summary>
        public void SetPermissions(PermissionDataSourceSecurityRoleInfo info)
        {
            var permissions = (Permissions ?? new DataSourcePermission[0]).Where(p => p.Right != info.Right).ToList();
            permissions.Add(info.ToPermission());
            Permissions = permissions.ToArray();
        }

        public bool IsExludedType(string typeID)
        {
            return ExcludedTypes != null && ExcludedTypes.Contains(typeID, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The data source's time-based usage rule, as a connection's security holds it.
        /// </summary>
        public TimeBasedUsageSettings ToTimeBasedUsageSettings()
        {
            return new TimeBasedUsageSettings
            {
                SelectedDayOfWeek = SelectedDayOfWeek,
                TimeBasedUsageDays = TimeBasedUsageDays,
                TimeBasedUsageEndTime = TimeBasedUsageEndTime,
                TimeBasedUsageHours = TimeBasedUsageHours,
                TimeBasedUsageStartTime = TimeBasedUsageStartTime
            };
        }
    }
}
