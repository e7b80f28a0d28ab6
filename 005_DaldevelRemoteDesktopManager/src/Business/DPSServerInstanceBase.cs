/*
 * Holds the settings of one server instance as plain properties, covering database,
 * authentication, two-factor, e-mail, RADIUS, syslog, logging and licensing values. The
 * constructor fills a handful of defaults, and every other property keeps its type default: null
 * strings, zero numbers, false flags and the zero enum value. Some members are computed on each
 * read. Url and WebAPIHelpUrl are built from HostName, HostPort, WebApplicationName and ForceHttps
 * through BuildUrl, and the Is...Supported flags compare the Version string against fixed minimum
 * versions.
 */
using System;
using System.Data.SqlTypes;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security;
using Daldevel.RemoteDesktopManager.Business.SecurityProviders;
using Daldevel.Drawing;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DPSServerInstanceBase
    {      
        /// <summary>
        /// Only the values below get defaults. For example, ConnectionString, Version and
        /// PhysicalPath stay null, and ports such as LDAPSPort and RadiusServerPort stay 0 until
        /// something assigns them.
        /// </summary>
        public DPSServerInstanceBase()
        {
			Name = "Daldevel Password Server";

			// Stored without a leading slash; WebApplicationFullName adds one, giving "/dvls".
			WebApplicationName = "dvls";
			AuthenticationWithDatabase = true;
			AuthenticationTrustedDomains = string.Empty;
			HostName = Environment.MachineName;
			HostPort = 80; // HTTP
			SessionCachingType = SessionCachingType.InSqlServer;
			DefaultPageSize = 10;
			
			SyslogServerHostName = string.Empty;
			EmailPort = 25;

			AllowBrowserExtension = true;

			TokenValidTime = 1440;
			WindowsEventLogEnabled = false;

			AutoCreateDomainUsersDefaultRepository = Guid.Empty.ToString();

			ValidationMode = ValidationModeType.Disabled;

			AutoCreateReadOnlyUser = true;
		}

        public SecureString AdministrationPassword { get; set; }

        public string AdministrationUsername { get; set; }

        public bool AllowBrowserExtension { get; set; }

        public string AllowedMaskedIPs { get; set; }

        public string AllowedSingleIPs { get; set; }

        public bool AllowLoginEmail { get; set; }

        public int AlternateBackupCodesCount { get; set; }

        public string AlternateEmailSecret { get; set; }

        public bool ApiHelpPageEnabled { get; set; }

        public string AuthAnvilHostName { get; set; }

        public string AuthAnvilSiteId { get; set; }

        public string AuthenticationDomain { get; set; }

        public string AuthenticationDomainController { get; set; }

        public bool AuthenticationMethodLegacy { get; set; }

        public bool AuthenticationMultiDomain { get; set; }

        public string AuthenticationTrustedDomains { get; set; }

        public string AuthenticationTrustedGroup { get; set; }

        public bool AuthenticationWithAzureAD { get; set; }

        public bool AuthenticationWithDatabase { get; set; }

        public bool AuthenticationWithDomain { get; set; }

        /// <summary>
        /// Logon with local machine user.
        /// </summary>
        public bool AuthenticationWithLocalMachine { get; set; }

        /// <summary>
        /// Logon with DPS user.
        /// </summary>
        public bool AuthenticationWithMembership { get; set; }

        public bool AutoCreateDomainUsers { get; set; }

        public string AutoCreateDomainUsersDefaultRepository { get; set; }

        public bool AutoCreateReadOnlyUser { get; set; }

        public int AutoLockAttemptCount { get; set; }

        public string AvailableAlternateTwoFactorTypes { get; set; }

        public string AzureMFACertFilePath { get; set; }

        public string AzureMFACertPassword { get; set; }

        public string AzureMFAGroupKey { get; set; }

        public string AzureMFAHostName { get; set; }

        public string AzureMFAIpAddress { get; set; }

        public string AzureMFALicenseKey { get; set; }

        public int CALUserCount { get; set; }

        /// <summary>
        /// ConfigFileName, a full path.
        /// </summary>
        public string ConfigFileName => FileUtils.Combine(PhysicalPath, "web.config");

        public string ConnectionString { get; set; }

        public string CustomDateFormat { get; set; }

        public string CustomTimeFormat { get; set; }

        public int DatabaseBackupJobTimer { get; set; }

        public int DatabaseConnectTimeout { get; set; }

        public bool DatabaseEncrypt { get; set; }

        public string DatabaseFailoverPartner { get; set; }

        public bool DatabaseIntegratedSecurity { get; set; }

        public int DatabaseMaxPoolSize { get; set; }

        public int DatabaseMinPoolSize { get; set; }

        public string DatabaseName { get; set; }

        public string DatabasePassword { get; set; }

        public string DatabaseServer { get; set; }

        public bool DatabaseTrustServerCertificate { get; set; }

        public string DatabaseUserName { get; set; }

        public DateTimeFormatMode DateTimeFormatMode { get; set; }

        public int DefaultPageSize { get; set; }

        public string DeniedMaskedIPs { get; set; }

        public string DeniedSingleIPs { get; set; }

        public string Description { get; set; }

        public string DuoApiHostname { get; set; }

        public string DuoIntegrationKey { get; set; }

        public string DuoSecretKey { get; set; }

        /// <summary>
        /// Edition, ExpirationDate, IsBlackListed, IsSubscription, IsTrial and MaxUserCount have
        /// private setters, so code outside this class can only read them.
        /// </summary>
        public DVLSEdition Edition { get; private set; }

        public string EmailAdministrator { get; set; }

        public bool EmailEnabled { get; set; }

        public bool EmailEnableSSL { get; set; }

        public string EmailHost { get; set; }

        public string EmailPassword { get; set; }

        public int EmailPort { get; set; }

        public string EmailSendAs { get; set; }

        public string EmailUserName { get; set; }

        public bool EnableBackup { get; set; }

        public bool EnableLDAPS { get; set; }

        public bool EncryptConfiguration { get; set; }

        public bool EventSubscriptionEnabled { get; set; }

        public DateTime? EventSubscriptionEnabledOnDateTime { get; set; }

        public string EventSubscriptionTimeZoneId { get; set; }

        public DateTime? ExpirationDate { get; private set; }

        public bool ForceHttps { get; set; }

        public bool ForcePublicIPValidation { get; set; }

        public string GeoIPCountries { get; set; }

        public string GeoIPLicenseKey { get; set; }

        public GeoIPMode GeoIPMode { get; set; }

        public string GeoIPUserID { get; set; }

        public string HostName { get; set; }

        public int HostPort { get; set; }

        public bool IsAppSettingsExists { get; set; }

        public bool IsAppSettingsInDb { get; set; }

        public bool IsBlackListed { get; private set; }

        public bool IsEnabledAutoLock { get; set; }

        public bool IsEnabledNVMode { get; set; }

        public bool IsEntryExpiringNotificationSupported
        {
            get { return SupportedIfAtLeastVersion("6.0.4.0"); }
        }

        public bool IsNew { get; set; }

        public bool IsNewEncryptionFileFormatSupported
        {
            get { return SupportedIfAtLeastVersion("4.0.19.0"); }
        }

        public bool IsSchedulerServiceSupported
        {
            get { return SupportedIfAtLeastVersion("4.7.1.0"); }
        }

        public bool IsSendInPlainText { get; set; }

        public bool IsSqlAzure { get; set; }

        public bool IsSubscription { get; private set; }

        public bool IsTrial { get; private set; }

        public int LDAPSPort { get; set; }

        public bool LogDebug { get; set; }

        public string LogLanguage { get; set; }

        public string LogoLink { get; set; }

        public LogoMode LogoMode { get; set; }

        public int MaxUserCount { get; private set; }

        public string Name { get; set; }

        public string PhysicalPath { get; set; }

        public bool ProxyEnabled { get; set; }

        public int RadiusClientPort { get; set; }

        public bool RadiusFailedOverServerEnabled { get; set; }

        public string RadiusFailedOverServerIp { get; set; }

        public int RadiusFailedOverServerPort { get; set; }

        public string RadiusFailedOverSharedSecret { get; set; }

        public string RadiusNasIdentifier { get; set; }

        public bool RadiusNasIdentifierEnabled { get; set; }

        public string RadiusServerIp { get; set; }

        public int RadiusServerPort { get; set; }

        public string RadiusSharedSecret { get; set; }

        public string RuntimeVersion { get; set; }

        public SendEmailResetTwoFactorToType SendEmailResetTwoFactorTo { get; set; }

        public ServerSecurityProviderConfiguration ServerSecurityProviderConfiguration { get; set; }

        public SessionCachingType SessionCachingType { get; set; }

        public bool SignalREnabled { get; set; }

        public bool SourceFromFile { get; set; }

        public SourceInstallationMode SourceInstallation { get; set; }

        public string SourceInstallationLocalPath { get; set; }

        public string SpecificEmailTwoFactor { get; set; }

        public SyslogSenderProtocol SyslogSenderProtocol { get; set; }

        public bool SyslogServerEnabled { get; set; }

        public string SyslogServerHostName { get; set; }

        public int SyslogServerPort { get; set; }

        /// <summary>
        /// TemplateDirectory, not used anymore.
        /// </summary>
        public string TemplateDirectory => string.Empty;

        public int TokenValidTime { get; set; }

        public string TwilioAccountSID { get; set; }

        public string TwilioAuthToken { get; set; }

        public string TwilioPhone { get; set; }

        public TwoFactorAuthenticationType TwoFactorDefaultAuthentication { get; set; }

        public int TwoFactorEmailInterval { get; set; }

        public string TwoFactorTypeSelected { get; set; }

        public TwoFactorUsageType TwoFactorUsage { get; set; }

        /// <summary>
        /// Rebuilt on every read, so a change to HostName, HostPort, WebApplicationName or
        /// ForceHttps shows up in the next value.
        /// </summary>
        public string Url => BuildUrl(HostName, HostPort, WebApplicationFullName, ForceHttps);

        public bool UseMultiDomain { get; set; }

        public bool UseRecursiveRoleGroup { get; set; }

        public DomainUsernameFormatType UsernameFormatType { get; set; }

        public ValidationModeType ValidationMode { get; set; }

        public string VascoSoapComponentType { get; set; }

        public string VascoSoapPasswordFormat { get; set; }

        public string VascoSoapUrl { get; set; }

        public string Version { get; set; }

        public string WebAPIHelpUrl => $"{Url}/{"Help"}";

        /// <summary>
        /// Ensures exactly one leading slash is added when missing. "dvls" becomes "/dvls", "/dvls"
        /// is returned as is, and an empty WebApplicationName gives "/".
        /// </summary>
        public string WebApplicationFullName
        {
            get
            {
                if (WebApplicationName.StartsWith("/"))
                {
                    return WebApplicationName;
                }
                return "/" + WebApplicationName;
            }
        }

        private string webApplicationName;
        /// <summary>
        /// The getter passes the backing field through StringUtils.NullToEmpty before returning it,
        /// while the setter stores whatever it is given, including null.
        /// </summary>
        public string WebApplicationName
        {
            get
            {
                return StringUtils.NullToEmpty(webApplicationName);
            }
            set
            {
                webApplicationName = value;
            }
        }

        public UserLicenceTypeMode UserLicenceType { get; set; }

        /// <summary>
        /// WebSiteName of the IIS Website.
        /// </summary>
        public string WebSiteName { get; set; }

        public bool WindowsAuthenticationEnabled { get; set; }

        public bool WindowsEventLogEnabled { get; set; }

        public static string BuildUrl(string hostName, int hostPort, string webApplicationName, bool forceHttps)
        {            
            string urlFormat = "http://{0}{2}{1}";
            if(forceHttps)
            {
                urlFormat = "https://{0}{2}{1}";
            }

            string port = string.Empty;

            if ((forceHttps == false && hostPort != 80 )  
                || (forceHttps && hostPort != 443)) 
            {
                port = string.Format(":{0}", hostPort);
            }

			return string.Format(urlFormat, hostName, webApplicationName, port);
        }

        private bool SupportedIfAtLeastVersion(string version, bool defaultValue = false)
        {
            if (string.IsNullOrEmpty(version))
            {
                return defaultValue;
            }

            if (string.IsNullOrEmpty(Version))
            {
                return defaultValue;
            }

            return new Version(Version) >= new Version(version);
        }

        /// <summary>
        /// Values for SourceInstallation. Web is the zero value, so an instance reports Web until
        /// SourceInstallation is assigned.
        /// </summary>
        public enum SourceInstallationMode
        {
            Web,
            Local,
        }
    }
}
