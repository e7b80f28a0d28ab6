using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a data source server reports about itself: its version, the features it supports and
    /// how users sign in.
    /// </summary>
    public class WebServerInfo
    {
        public bool AuthenticationWithAzureAD { get; set; }

        public bool AuthenticationWithDomain { get; set; }

        public TwoFactorAuthenticationType[] AvailableAlternateTwoFactorTypes { get; set; }

        public string AzureADClientID { get; set; }

        public string AzureADRedirectUri { get; set; }

        public string AzureADResourceId { get; set; }

        public string AzureADTenantID { get; set; }

        public bool BackupEnabled { get; set; }

        public bool DaldevelGatewayEnabled { get; set; }

        public int DatabaseVersion { get; set; }

        public string DomainName { get; set; }

        [XmlIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// True when the server could not be reached or its answer could not be read.
        /// </summary>
        [XmlIgnore]
        public bool Failed { get; set; }

        public bool Is2FATwilioActivated { get; set; }

        public bool IsLimitedMode { get; set; }

        public bool LoginEmailEnabled { get; set; }

        public long MaxUploadSizeByte { get; set; }

        public bool PamEnabled { get; set; }

        public bool ProxyEnabled { get; set; }

        public bool SupportsAzureADAuthentication { get; set; }

        public bool SupportsChildGroupRename { get; set; }

        public bool SupportsMarkAsClosedRunnings { get; set; }

        public bool SupportsRecordingServer { get; set; }

        public bool SupportsRemoteTRPRecording { get; set; }

        public bool SupportsRoleAssignment { get; set; }

        public bool SupportsSearchHandbookPagesAPI { get; set; }

        public bool SupportsSecurityGroupAssignment { get; set; }

        public bool SupportsSeparateDataSourceSettingsSavingAPIs { get; set; }

        public bool SupportsServerAdminActionsLogging { get; set; }

        public bool SupportsServerDiagnostics { get; set; }

        public bool SupportsUserLicenceTypeMode { get; set; }

        public bool SupportsUserListItem { get; set; }

        public TwoFactorAuthenticationType TwoFactorDefault { get; set; }

        public TwoFactorUsageType TwoFactorUsageType { get; set; }

        public bool WindowsAuthenticationEnabled { get; set; }
    }
}
