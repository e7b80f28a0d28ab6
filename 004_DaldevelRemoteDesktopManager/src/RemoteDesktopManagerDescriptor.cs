/*
 * Concrete descriptor for the main GUI build, supplying the identity members that
 * ApplicationDescriptor leaves abstract and overriding several links and filters.
 * Edition-dependent values either test RegistrationManager.IsFreeEdition directly or run a
 * constant through GetEditionTag. In the free edition the option base therefore becomes
 * RemoteDesktopManagerFree, and every file name the base class derives from it follows. All values
 * are recomputed on each read.
 */
namespace Daldevel.RemoteDesktopManager
{
    using Business;
    using static Daldevel.RemoteDesktopManager.Extensions;

    public class RemoteDesktopManagerDescriptor : ApplicationDescriptor
    {
        /// <summary>
        /// Used only for the full edition; ApplicationName returns a separate literal for the free
        /// edition.
        /// </summary>
        private const string APPLICATION_NAME = "Remote Desktop Manager";
        private const string BASE_OPTION_FILE_NAME = "RemoteDesktopManager";
        /// <summary>
        /// Passed through GetEditionTag, so the free edition uses
        /// Daldevel\RemoteDesktopManagerFree.
        /// </summary>
        private const string LOCAL_APPLICATION_SUB_DIRECTORY = "Daldevel\\RemoteDesktopManager";
        private const string MANIFEST_ENTERPRISE = "Daldevel.RemoteDesktopManager.RDMEnterprise.png";
        private const string MANIFEST_FREE = "Daldevel.RemoteDesktopManager.RDMFree.png";
        private const string REGISTRY_INSTALL_PATH = "SOFTWARE\\RemoteDesktopManager";
        /// <summary>
        /// Unlike the install path, this policy path is returned without an edition tag, so both
        /// editions share it.
        /// </summary>
        private const string REGISTRY_POLICY_PATH = "SOFTWARE\\Policies\\Daldevel\\RemoteDesktopManager";

        /// <summary>
        /// The icon reuses the small application image.
        /// </summary>
        public override Core.Graphics.IImage ApplicationIcon => Managers.ImageResources.ApplicationSmall;

        public override Core.Graphics.IImage ApplicationLarge => Managers.ImageResources.ApplicationLarge;

        public override Core.Graphics.IImage ApplicationSmall => Managers.ImageResources.ApplicationSmall;

        /// <summary>
        /// RemoteDesktopManager.exe, or RemoteDesktopManagerFree.exe in the free edition.
        /// </summary>
        public override string ExecutableName => this.GetEditionTag(BASE_OPTION_FILE_NAME) + ".exe";

        public override string WebSiteForum => "https://forum.vendor.example/product/rdm-linux";

        public override string[] ImportFilter
        {
            get
            {
                // Extensions are listed without dots, in the same form as the base DefaultFilter
                // entry.
                return new[] { "pvm", "rdm", "xml", "rdp", "vnc", "csv", "rdg", "zip", "rde", "vrd", "vre" };
            }
        }

        public override string ManifestEnterpriseImage => MANIFEST_ENTERPRISE;

        public override string ManifestFreeImage => MANIFEST_FREE;

        public override string WebSiteChangeHistory
        {
            get
            {
                return Managers.RegistrationManager.IsFreeEdition ? "https://mac.product.example/Home/ChangeHistoryFree" : "https://mac.product.example/Home/ChangeHistory";
            }
        }

        public override string WebSiteFeatures => "https://mac.product.example/Home/Features";

        public override string WebSiteHelp => "http://helpmac.product.example/gettingstarted_whatisremotedesktopmanager.htm";

        public override string ApplicationName
        {
            get
            {
                return Managers.RegistrationManager.IsFreeEdition ? "Remote Desktop Manager Free" : APPLICATION_NAME;
            }
        }

        public override Business.ProductLicense.ProductNames Product
        {
            get
            {
                // The same product name is returned for both editions.
                return Business.ProductLicense.ProductNames.OsxManager;
            }
        }
        public override string ApplicationTag
        {
            get
            {
                // Base of the update keys in UpdateProgramExe, UpdateProgramUrl and
                // UpdateProgramVersion, e.g. RDMLinux{0}.Url= or RDMLinuxFree{0}.Url=.
                return "RDMLinux";
            }
        }

        public override ApplicationType ApplicationType => ApplicationType.Main;

        public override string ChangeHistoryUpdateBetaUrl
        {
            get
            {
                // GetEditionTag() with its empty default yields "" or "Free", which is spliced
                // between the fixed prefix and suffix before TrackingManager.CreateUrl adds the
                // check-update campaign.
                return Daldevel.RemoteDesktopManager.Managers.TrackingManager.CreateUrl("https://vendor.example/data/Rdmlinux" + this.GetEditionTag() + "ChangeHistoryBetaUpdate.htm", Daldevel.RemoteDesktopManager.Managers.TrackingManager.CampaignCheckUpdate);
            }
        }

        public override string ChangeHistoryUpdateUrl
        {
            get
            {
                return Daldevel.RemoteDesktopManager.Managers.TrackingManager.CreateUrl("https://vendor.example/data/Rdmlinux" + this.GetEditionTag() + "ChangeHistoryUpdate.htm", Daldevel.RemoteDesktopManager.Managers.TrackingManager.CampaignCheckUpdate);
            }
        }

        public override ApplicationSource ClientApplication => ApplicationSource.GUI;

        public override string LocalApplicationSubDirectory => this.GetEditionTag(LOCAL_APPLICATION_SUB_DIRECTORY);

        public override string OptionBaseFileName => this.GetEditionTag(BASE_OPTION_FILE_NAME);

        public override string RegisterFreeHelpUrl => "http://help.product.example/registration_freeedition.htm";

        /// <summary>
        /// Edition-tagged, so the free edition reads its own install key ending in
        /// RemoteDesktopManagerFree.
        /// </summary>
        public override string RegistryApplicationPath => this.GetEditionTag(REGISTRY_INSTALL_PATH);

        public override string RegistryPolicyPath => REGISTRY_POLICY_PATH;

        /// <summary>
        /// Reports MacFree or MacEnterprise by edition, replacing the base's fixed MacEnterprise.
        /// </summary>
        public override UserLicenseType UserLicenseType => Managers.RegistrationManager.IsFreeEdition ? UserLicenseType.MacFree : UserLicenseType.MacEnterprise;

        public override string WebSiteFollowUs => "https://product.example/Home/FollowUs";

        public override string WebSiteTwoFactorEmailHelp => "http://helpserver.vendor.example/2fasettings_email.htm";

        public override string WebSiteTwoFactorHelp => "http://helpserver.vendor.example/2fasetting_summarydialog.htm";

        public override string WebSiteTwoFactorSmsHelp => "http://helpserver.vendor.example/2fasettings_sms.htm";

        /// <summary>
        /// Accepts every connection type, overriding the base, which rejects all of them.
        /// </summary>
        public override bool IsValidConnectionType(ConnectionType connectionType)
        {
            return true;
        }
    }
}
