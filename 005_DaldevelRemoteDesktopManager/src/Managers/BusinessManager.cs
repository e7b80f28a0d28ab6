using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The services the business layer calls back into, set by the client when it starts.
    /// </summary>
    public static class BusinessManager
    {
        public static IBusinessAddOnService AddOnService { get; set; }

        public static IBusinessApplicationService ApplicationService { get; set; }

        public static IBusinessCertificateService CertificateService { get; set; }

        public static IBusinessConnectionService ConnectionService { get; set; }

        public static IBusinessDataSourceService DataSourceService { get; set; }

        public static IBusinessEncryptionService EncryptionService { get; set; }

        public static BusinessFormatServiceBase FormatService { get; set; }

        public static BusinessHelperService HelperService { get; set; }

        public static IBusinessImageService ImageService { get; set; }

        public static IBusinessLinuxCredentialService LinuxCredentialService { get; set; }

        public static IBusinessLocalizationService LocalizationService { get; set; }

        public static BusinessLogServiceBase LogService { get; set; }

        public static IBusinessOpenedConnectionService OpenedConnectionService { get; set; }

        public static IBusinessOptionService OptionService { get; set; }

        public static IBusinessProfilerService ProfilerService { get; set; }

        public static IBusinessRepositoryService RepositoryService { get; set; }

        public static IBusinessSecurityProviderService SecurityProviderService { get; set; }

        public static IBusinessSecurityScoreService SecurityScoreService { get; set; }

        public static IBusinessSecurityService SecurityService { get; set; }

        public static IBusinessSupportService SupportService { get; set; }

        public static BusinessUIServiceBase UIService { get; set; }

        public static IBusinessVariableService VariableService { get; set; }
    }
}
