/*
 * Gives the whole project one static access point to application services and factories. The
 * global using static on this line brings every property below into scope in every file of the
 * compilation, so code can write OptionService or ConnectionService without naming the class. Each
 * property is a getter that asks ServiceContainer for the matching interface on every read.
 * Nothing is stored here, so what a read returns comes from the container at that moment, not from
 * this class.
 */
global using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Core;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The class has the same name as the namespace it sits in, which is why the import above
    /// spells out Daldevel.RemoteDesktopManager.Kernel.Kernel. A bare Kernel written inside the
    /// Daldevel.RemoteDesktopManager namespace can resolve to the namespace rather than to this
    /// class.
    /// </summary>
    public static class Kernel
    {
        /// <summary>
        /// Resolve runs on every access, so code that reads a property twice makes two container
        /// lookups. Hold the result in a local variable when one service is used many times in a
        /// loop.
        /// </summary>
        public static IRDPService RDPService { get { return ServiceContainer.Resolve<IRDPService>(); } }
        public static IActionService ActionService { get { return ServiceContainer.Resolve<IActionService>(); } }

        public static IAddOnService AddOnService { get { return ServiceContainer.Resolve<IAddOnService>(); } }

        public static IAdvancedSearchService AdvancedSearchService { get { return ServiceContainer.Resolve<IAdvancedSearchService>(); } }

        public static IApplicationService ApplicationService { get { return ServiceContainer.Resolve<IApplicationService>(); } }

        public static IAzureAuthService AzureAuthService { get { return ServiceContainer.Resolve<IAzureAuthService>(); } }

        public static ILocalLogService LocalLogService { get { return ServiceContainer.Resolve<ILocalLogService>(); } }

        public static IAuthenticationService AuthenticationService { get { return ServiceContainer.Resolve<IAuthenticationService>(); } }

        public static ICertificateService CertificateService { get { return ServiceContainer.Resolve<ICertificateService>(); } }

        public static IClipboardService ClipboardService { get { return ServiceContainer.Resolve<IClipboardService>(); } }

        public static ICloudService CloudService { get { return ServiceContainer.Resolve<ICloudService>(); } }

        public static IConnectionDefinitionService ConnectionDefinitionService { get { return ServiceContainer.Resolve<IConnectionDefinitionService>(); } }

        public static IConnectionOverrideService ConnectionOverrideService { get { return ServiceContainer.Resolve<IConnectionOverrideService>(); } }

        public static IConnectionService ConnectionService { get { return ServiceContainer.Resolve<IConnectionService>(); } }

        public static IConnectionStringService ConnectionStringService { get { return ServiceContainer.Resolve<IConnectionStringService>(); } }

        public static IConnectionTypeService ConnectionTypeService { get { return ServiceContainer.Resolve<IConnectionTypeService>(); } }

        public static IConsoleService ConsoleService { get { return ServiceContainer.Resolve<IConsoleService>(); } }

        public static IContactTypeService ContactTypeService { get { return ServiceContainer.Resolve<IContactTypeService>(); } }

        public static ICookiesService CookiesService { get { return ServiceContainer.Resolve<ICookiesService>(); } }

        public static ICyberArkAimService CyberArkAimService { get { return ServiceContainer.Resolve<ICyberArkAimService>(); } }

        public static ISyncTypeService SyncTypeService { get { return ServiceContainer.Resolve<ISyncTypeService>(); } }

        public static ICountryService CountryService { get { return ServiceContainer.Resolve<ICountryService>(); } }

        public static ICredentialService CredentialService { get { return ServiceContainer.Resolve<ICredentialService>(); } }

        public static IDataEntryConnectionTypeService DataEntryConnectionTypeService { get { return ServiceContainer.Resolve<IDataEntryConnectionTypeService>(); } }

        public static IDataSourceService DataSourceService { get { return ServiceContainer.Resolve<IDataSourceService>(); } }

        public static IDataSourceTypeService DataSourceTypeService { get { return ServiceContainer.Resolve<IDataSourceTypeService>(); } }

        public static IDiagnosticService DiagnosticService { get { return ServiceContainer.Resolve<IDiagnosticService>(); } }

        public static IDocumentTypeService DocumentTypeService { get { return ServiceContainer.Resolve<IDocumentTypeService>(); } }

        public static IDomainService DomainService { get { return ServiceContainer.Resolve<IDomainService>(); } }

        public static IEmbeddedViewService EmbeddedViewService { get { return ServiceContainer.Resolve<IEmbeddedViewService>(); } }

        public static IErrorService ErrorService { get { return ServiceContainer.Resolve<IErrorService>(); } }

        public static IFileService FileService { get { return ServiceContainer.Resolve<IFileService>(); } }

        public static IGroupConnectionService GroupConnectionService { get { return ServiceContainer.Resolve<IGroupConnectionService>(); } }

        public static IHtmlExportService HtmlExportService { get { return ServiceContainer.Resolve<IHtmlExportService>(); } }

        public static IImageService ImageService { get { return ServiceContainer.Resolve<IImageService>(); } }

        public static IImageUtilsService ImageUtilsService { get { return ServiceContainer.Resolve<IImageUtilsService>(); } }

        public static IImportExportService ImportExportService { get { return ServiceContainer.Resolve<IImportExportService>(); } }

        public static IInstallationPathService InstallationPathService { get { return ServiceContainer.Resolve<IInstallationPathService>(); } }

        public static IKeywordsService KeywordsService { get { return ServiceContainer.Resolve<IKeywordsService>(); } }

        public static ILastPassService LastPassService { get { return ServiceContainer.Resolve<ILastPassService>(); } }

        public static ILocalizationService LocalizationService { get { return ServiceContainer.Resolve<ILocalizationService>(); } }

        public static ILockService LockService { get { return ServiceContainer.Resolve<ILockService>(); } }

        public static ILucidService LucidService { get { return ServiceContainer.Resolve<ILucidService>(); } }

        public static IMigrationConnectionService MigrationConnectionService { get { return ServiceContainer.Resolve<IMigrationConnectionService>(); } }

        public static INameIDService NameIDService { get { return ServiceContainer.Resolve<INameIDService>(); } }

        public static INetworkService NetworkService { get { return ServiceContainer.Resolve<INetworkService>(); } }

        public static INotificationService NotificationService { get { return ServiceContainer.Resolve<INotificationService>(); } }

        public static IOnePasswordService OnePasswordService { get { return ServiceContainer.Resolve<IOnePasswordService>(); } }

        public static IOpenedConnectionService OpenedConnectionService { get { return ServiceContainer.Resolve<IOpenedConnectionService>(); } }

        public static IOptionService OptionService { get { return ServiceContainer.Resolve<IOptionService>(); } }

        public static IPingService PingService { get { return ServiceContainer.Resolve<IPingService>(); } }

        /// <summary>
        /// This property name drops the Service suffix its interface carries, so callers write
        /// PlayList. Renaming it changes every unqualified call site that the global import reaches
        /// across the project.
        /// </summary>
        public static IPlayListService PlayList { get { return ServiceContainer.Resolve<IPlayListService>(); } }

        public static IPMProService PMProService { get { return ServiceContainer.Resolve<IPMProService>(); } }

        public static IPortService PortService { get { return ServiceContainer.Resolve<IPortService>(); } }

        public static IPrivateConnectionService PrivateConnectionService { get { return ServiceContainer.Resolve<IPrivateConnectionService>(); } }

        public static IPrivateKeyService PrivateKeyService { get { return ServiceContainer.Resolve<IPrivateKeyService>(); } }

        public static IProfileService ProfileService { get { return ServiceContainer.Resolve<IProfileService>(); } }

        public static IProxyService ProxyService { get { return ServiceContainer.Resolve<IProxyService>(); } }

        public static IQuickConnectService QuickConnectService { get { return ServiceContainer.Resolve<IQuickConnectService>(); } }

        public static IRDMOService RDMOService { get { return ServiceContainer.Resolve<IRDMOService>(); } }

        public static IRegistrationService RegistrationService { get { return ServiceContainer.Resolve<IRegistrationService>(); } }

        public static IReportService ReportService { get { return ServiceContainer.Resolve<IReportService>(); } }

        public static IRtfHelperService RtfHelperService { get { return ServiceContainer.Resolve<IRtfHelperService>(); } }

        public static IScreenHelperService ScreenHelperService { get { return ServiceContainer.Resolve<IScreenHelperService>(); } }

        public static ISecurityProviderService SecurityProviderService { get { return ServiceContainer.Resolve<ISecurityProviderService>(); } }

        public static ISendKeyService SendKeyService { get { return ServiceContainer.Resolve<ISendKeyService>(); } }

        public static ISessionToolTypeService SessionToolTypeService { get { return ServiceContainer.Resolve<ISessionToolTypeService>(); } }

        public static IStickyPasswordService StickyPasswordService { get { return ServiceContainer.Resolve<IStickyPasswordService>(); } }

        public static ISupportService SupportService { get { return ServiceContainer.Resolve<ISupportService>(); } }

        public static ISystemService SystemService { get { return ServiceContainer.Resolve<ISystemService>(); } }

        public static ITeamPassService TeamPassService { get { return ServiceContainer.Resolve<ITeamPassService>(); } }

        public static ITemplateService TemplateService { get { return ServiceContainer.Resolve<ITemplateService>(); } }

        public static ITrackingService TrackingService { get { return ServiceContainer.Resolve<ITrackingService>(); } }

        public static ITrayiconService TrayiconService { get { return ServiceContainer.Resolve<ITrayiconService>(); } }

        public static ITrayNotifierService TrayNotifierService { get { return ServiceContainer.Resolve<ITrayNotifierService>(); } }

        public static ITwoFactorService TwoFactorService { get { return ServiceContainer.Resolve<ITwoFactorService>(); } }

        public static IUIService UIService { get { return ServiceContainer.Resolve<IUIService>(); } }

        public static IUnsafeEncryptionService UnsafeEncryptionService { get { return ServiceContainer.Resolve<IUnsafeEncryptionService>(); } }

        public static IUpdateService UpdateService { get { return ServiceContainer.Resolve<IUpdateService>(); } }

        public static IUserNotificationService UserNotificationService { get { return ServiceContainer.Resolve<IUserNotificationService>(); } }

        public static IVPNService VPNService { get { return ServiceContainer.Resolve<IVPNService>(); } }

        public static IWaykDataSourceService WaykDataSourceService { get { return ServiceContainer.Resolve<IWaykDataSourceService>(); } }

        public static IWebBrowserService WebBrowserService { get { return ServiceContainer.Resolve<IWebBrowserService>(); } }

        public static IZohoVaultService ZohoVaultService { get { return ServiceContainer.Resolve<IZohoVaultService>(); } }

        /// <summary>
        /// These four members resolve factory interfaces the same way the services above do. When
        /// adding a member, pick its name with care. A name that matches a static member brought in
        /// by another using static makes unqualified uses of that name ambiguous, and they fail to
        /// compile. A member of the calling class with the same name takes precedence over the one
        /// here without any warning.
        /// </summary>
        public static IBitmapWrapperFactory BitmapWrapperFactory { get { return ServiceContainer.Resolve<IBitmapWrapperFactory>(); } }
        public static IConnectorFactory ConnectorFactory { get { return ServiceContainer.Resolve<IConnectorFactory>(); } }
        public static IImageFactory ImageFactory { get { return ServiceContainer.Resolve<IImageFactory>(); } }
        public static IVPNOpenerFactory VPNOpenerFactory { get { return ServiceContainer.Resolve<IVPNOpenerFactory>(); } }
    }
}
