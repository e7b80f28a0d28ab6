/*
 * Builds the client's service set at startup by creating one instance of each implementation and
 * registering it in ServiceContainer under an interface or base type. After the container entries,
 * RegisterBusinessManagerServices fills the static properties of BusinessManager and sets
 * ImageResources.SvgConverterService. Lookups made before Initialize runs find nothing this method
 * registers. Each call creates fresh instances rather than reusing earlier ones.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager
{
    public static class ServiceInitializer
    {
        public static void Initialize()
        {
            // Registered under an abstract base class rather than an interface, so lookups must
            // use typeof(BaseKeyboardSimulator) to find it.
            ServiceContainer.Register(typeof(BaseKeyboardSimulator), new Client.KeyboardSimulator());

            ServiceContainer.Register(typeof(IActionService), new ActionService());
            ServiceContainer.Register(typeof(IDiagnosticService), new DiagnosticService());
            ServiceContainer.Register(typeof(IUIService), new Services.UIService());
            ServiceContainer.Register(typeof(IEmbeddedViewService), new EmbeddedViewService());
            ServiceContainer.Register(typeof(IImageUtilsService), new Client.ImageUtilsService());
            ServiceContainer.Register(typeof(IAzureAuthService), new Client.AzureAuthService());
            ServiceContainer.Register(typeof(IScreenHelperService), new ScreenHelperService());
            ServiceContainer.Register(typeof(ILucidService), new Client.LucidService());
            ServiceContainer.Register(typeof(Core.Graphics.IBitmapWrapperFactory), new Graphics.BitmapWrapperFactory());
            ServiceContainer.Register(typeof(Core.Graphics.IImageFactory), new Graphics.ImageFactory());
            ServiceContainer.Register(typeof(Core.IConnectorFactory), new Client.ConnectorFactory());

            ServiceContainer.Register(typeof(Core.IVPNOpenerFactory), new Client.VPNOpenerFactory());
            ServiceContainer.Register(typeof(ITerminalScriptService), new TerminalScriptService());
            

            // These services are assigned to static properties rather than registered in the
            // container, so callers reach them through BusinessManager instead of
            // ServiceContainer.
            RegisterBusinessManagerServices();
        }

        private static void RegisterBusinessManagerServices()
        {
            // One instance is assigned to both EncryptionService and SecurityService below, so the
            // two properties share whatever state it holds. Creating a separate instance for each
            // would split that state.
            var securityService = new BusinessSecurityService();
            BusinessManager.AddOnService = new BusinessAddOnService();
            BusinessManager.ApplicationService = new BusinessApplicationService();
            BusinessManager.CertificateService = new BusinessCertificateService();
            BusinessManager.ConnectionService = new BusinessConnectionService();
            BusinessManager.DataSourceService = new BusinessDataSourceService();
            BusinessManager.EncryptionService = securityService;
            BusinessManager.FormatService = new BusinessFormatService();
            BusinessManager.HelperService = new BusinessHelperService();
            BusinessManager.ImageService = new BusinessImageService();
            BusinessManager.LocalizationService = new BusinessLocalizationService();
            BusinessManager.LogService = new BusinessLogService();
            BusinessManager.OpenedConnectionService = new BusinessOpenedConnectionService();
            BusinessManager.OptionService = new BusinessOptionService();
            BusinessManager.ProfilerService = new BusinessProfilerService();
            BusinessManager.RepositoryService = new BusinessRepositoryService();
            BusinessManager.SecurityProviderService = new BusinessSecurityProviderService();
            BusinessManager.SecurityScoreService = new BusinessSecurityScoreService();
            BusinessManager.SecurityService = securityService;
            BusinessManager.UIService = new BusinessUIService();
            BusinessManager.VariableService = new BusinessVariableService();

            //Support
            BusinessManager.SupportService = new BusinessSupportService();

            //Linux Credentials
            BusinessManager.LinuxCredentialService = new Services.LinuxCredentialService();

            // This property lives on ImageResources rather than BusinessManager, so it is set
            // apart from the business services above.
            ImageResources.SvgConverterService = new Daldevel.RemoteDesktopManager.Managers.ImageManager.SvgConverterService();

        }
    }
}
