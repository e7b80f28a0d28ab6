/*
 * Builds the application's service registry at startup by creating one instance of each service
 * class and registering it in ServiceContainer under its interface type, then registering a
 * ThreadTool with ThreadManager. It all happens eagerly in a single call, in the listed order, so
 * each constructor runs here and a constructor that throws stops every registration after it. The
 * instances made here are separate objects from those that ServiceMediator.RegisterDefaultServices
 * creates for the generic connection type interfaces, even where the class is the same.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class ServiceInitializer
    {
        /// <summary>
        /// Each call builds a fresh set of instances, so a second call registers new objects under
        /// the same keys, and what that does depends on ServiceContainer.Register.
        /// </summary>
        public static void Initialize()
        {
            // The key is the interface Type, so a lookup by interface is matched to the instance
            // created on the same line, and swapping an implementation means changing only the
            // second argument.
            ServiceContainer.Register(typeof(IApplicationService), new ApplicationService());
            ServiceContainer.Register(typeof(IWebBrowserService), new WebBrowserService());
            ServiceContainer.Register(typeof(IClipboardService), new ClipboardService());
            ServiceContainer.Register(typeof(IConnectionOverrideService), new ConnectionOverrideService());            
            ServiceContainer.Register(typeof(IConnectionService), new ConnectionService());            
            ServiceContainer.Register(typeof(IConnectionStringService), new ConnectionStringService());
            // ConnectionTypeService, DataEntryConnectionTypeService, DocumentTypeService and
            // ContactTypeService are registered here under their own interfaces and again, as
            // separate new instances, under IBaseConnectionTypeService keys in ServiceMediator, so
            // state held inside one instance is not seen through the other key.
            ServiceContainer.Register(typeof(IConnectionTypeService), new ConnectionTypeService());           
            ServiceContainer.Register(typeof(IContactTypeService), new ContactTypeService());
            ServiceContainer.Register(typeof(ICountryService), new CountryService());
            ServiceContainer.Register(typeof(IDataEntryConnectionTypeService), new DataEntryConnectionTypeService());
            ServiceContainer.Register(typeof(IDataSourceTypeService), new DataSourceTypeService());
            ServiceContainer.Register(typeof(IDocumentTypeService), new DocumentTypeService());
            ServiceContainer.Register(typeof(IDomainService), new DomainService());
            ServiceContainer.Register(typeof(IFileService), new FileService());
            ServiceContainer.Register(typeof(IHtmlExportService), new HtmlExportService());
            ServiceContainer.Register(typeof(IImageService), new ImageService());
            ServiceContainer.Register(typeof(IImportExportService), new ImportExportService());
            ServiceContainer.Register(typeof(IInstallationPathService), new InstallationPathService());
            ServiceContainer.Register(typeof(ICyberArkAimService), new CyberArkAimService());
            ServiceContainer.Register(typeof(ILastPassService), new LastPassService());
            ServiceContainer.Register(typeof(ILocalizationService), new LocalizationService());
            ServiceContainer.Register(typeof(ILockService), new LockService());
            ServiceContainer.Register(typeof(IOnePasswordService), new OnePasswordService());
            ServiceContainer.Register(typeof(IOptionService), new OptionService());
            ServiceContainer.Register(typeof(IPlayListService), new PlayListService());
            ServiceContainer.Register(typeof(IPrivateKeyService), new PrivateKeyService());
            ServiceContainer.Register(typeof(IRDPService), new RDPService());
            ServiceContainer.Register(typeof(IRegistrationService), new RegistrationService());
            ServiceContainer.Register(typeof(IReportService), new ReportService());
            ServiceContainer.Register(typeof(IRtfHelperService), new RtfHelperService());
            // The ISessionToolTypeService key is served by SessionToolConnectionTypeService, whose
            // name does not follow the interface name, so search by the class name when tracing
            // this interface.
            ServiceContainer.Register(typeof(ISessionToolTypeService), new SessionToolConnectionTypeService());
            ServiceContainer.Register(typeof(ISupportService), new SupportService());
            ServiceContainer.Register(typeof(IStickyPasswordService), new StickyPasswordService());
            ServiceContainer.Register(typeof(ISystemService), new SystemService());
            ServiceContainer.Register(typeof(ITemplateService), new TemplateService());
            ServiceContainer.Register(typeof(ITrackingService), new TrackingService());
            ServiceContainer.Register(typeof(IUpdateService), new UpdateService());
            ServiceContainer.Register(typeof(IUserNotificationService), new UserNotificationService());
            // VPNService is registered under IVPNService here and, as another instance, under the
            // VPN descriptor interface in ServiceMediator.
            ServiceContainer.Register(typeof(IVPNService), new VPNService());
            ServiceContainer.Register(typeof(IOpenedConnectionService), new OpenedConnectionService());
            ServiceContainer.Register(typeof(IDataSourceService), new DataSourceService());
            ServiceContainer.Register(typeof(IPrivateConnectionService), new PrivateConnectionService());
            ServiceContainer.Register(typeof(IProfileService), new ProfileService());
            ServiceContainer.Register(typeof(IQuickConnectService), new QuickConnectService());
            ServiceContainer.Register(typeof(IAddOnService), new AddOnService());
            ServiceContainer.Register(typeof(IAdvancedSearchService), new AdvancedSearchService());
            ServiceContainer.Register(typeof(IPMProService), new PMProService());
            ServiceContainer.Register(typeof(ITwoFactorService), new TwoFactorService());
            // The wrappers shown nearby, such as SendKeyService and SecurityProviderService, have
            // no fields and only forward to static managers, so their place in this order does not
            // affect them.
            ServiceContainer.Register(typeof(ISendKeyService), new SendKeyService());
            ServiceContainer.Register(typeof(IRDMOService), new RDMOService());
            ServiceContainer.Register(typeof(INetworkService), new NetworkService());
            ServiceContainer.Register(typeof(IPingService), new PingService());
            ServiceContainer.Register(typeof(ISecurityProviderService), new SecurityProviderService());
            ServiceContainer.Register(typeof(IBackupService), new BackupService());
            ServiceContainer.Register(typeof(IZohoVaultService), new ZohoVaultService());
            ServiceContainer.Register(typeof(IConnectionDefinitionService), new ConnectionDefinitionService());
            ServiceContainer.Register(typeof(INameIDService), new NameIDService());
            ServiceContainer.Register(typeof(IConsoleService), new ConsoleService());
            ServiceContainer.Register(typeof(ITeamPassService), new TeamPassService());
            ServiceContainer.Register(typeof(IErrorService), new ErrorService());
            ServiceContainer.Register(typeof(IKeywordsService), new KeywordsService());
            ServiceContainer.Register(typeof(ISyncTypeService), new SyncTypeService());
            // IGroupConnectionService is served by GroupConnectionService, which is a different
            // class from the GroupConnectionTypeService that ServiceMediator registers for the
            // group connection type interface.
            ServiceContainer.Register(typeof(IGroupConnectionService), new GroupConnectionService());
            ServiceContainer.Register(typeof(ILocalLogService), new LocalLogService());
            ServiceContainer.Register(typeof(IUnsafeEncryptionService), new UnsafeEncryptionService());
            ServiceContainer.Register(typeof(ICloudService), new CloudService());
            ServiceContainer.Register(typeof(ICookiesService), new CookiesService());
            ServiceContainer.Register(typeof(IProxyService), new ProxyService());
            ServiceContainer.Register(typeof(IMigrationConnectionService), new MigrationConnectionService());

            // The thread tool is registered only after every service is in the container, making
            // it the last step of this startup sequence.
            ThreadManager.RegisterTool(new ThreadTool());
        }
    }
}
