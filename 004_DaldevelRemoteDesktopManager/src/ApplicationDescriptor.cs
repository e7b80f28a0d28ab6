/*
 * Abstract base that describes one application build: its names, icons, settings file names,
 * update keys, licensing labels and web links. Subclasses supply the identity members (name, tag,
 * option base file name, icons, some URLs). The base derives file names and update keys from them
 * on every read, so nothing is cached. Many derived values pass through GetEditionTag, which
 * appends "Free" while RegistrationManager reports the free edition, so one descriptor yields
 * different names and keys per edition. Virtual links that return null or an empty string here
 * have no default and are left for subclasses to provide.
 */
namespace Daldevel.RemoteDesktopManager
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Managers;
    using static Daldevel.RemoteDesktopManager.Business.ProductLicense;

    public abstract class ApplicationDescriptor : IApplicationDescriptor
    {
        /// <summary>
        /// Used both as the only entry of DefaultFilter and as TrackingCode, so changing it changes
        /// both.
        /// </summary>
        private const string RDM_FILTER = "rdm";
        private const string DEFAULT_EXTENSION = ".rdm";
        public abstract IImage ApplicationIcon { get; }

        public abstract IImage ApplicationLarge { get; }

        public abstract IImage ApplicationSmall { get; }

        public abstract string ApplicationName { get; }
        public abstract ProductNames Product { get; }

        public abstract string ApplicationTag { get; }

        public abstract ApplicationType ApplicationType { get; }

        public abstract string ChangeHistoryUpdateBetaUrl { get; }

        public abstract string ChangeHistoryUpdateUrl { get; }

        public abstract ApplicationSource ClientApplication { get; }

        public abstract string ExecutableName { get; }
        public abstract string LocalApplicationSubDirectory { get; }

        public abstract string OptionBaseFileName { get; }

        public virtual IImage ApplicationTrayIcon => this.ApplicationIcon;

        /// <summary>
        /// Not virtual: every descriptor reports the Mac platform whatever the subclass.
        /// </summary>
        public ApplicationPlatform ClientPlatform => ApplicationPlatform.Mac;

        public virtual IImage DashboardApplicationLarge => this.ApplicationLarge;

        /// <summary>
        /// A new array is built on each read, so a caller that edits the returned array does not
        /// affect later reads.
        /// </summary>
        public virtual string[] DefaultFilter
        {
            get
            {
                return new string[] { RDM_FILTER };
            }
        }

        public virtual string[] ImportFilter
        {
            get
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// With an option base of RemoteDesktopManager this gives RemoteDesktopManager.lyt, or
        /// RemoteDesktopManagerFree.lyt when the subclass tags the base for the free edition.
        /// </summary>
        public string OptionLayoutFileName => this.OptionBaseFileName + ".lyt";

        public virtual string TrackingWebSite
        {
            get
            {
                return "linux.product.example";
            }
        }

        public string UpdateFeedBetaUrl => "http://vendor.example/products.htm";

        public string UpdateFeedUrl => "http://vendor.example/products.htm";

        /// <summary>
        /// Removes every space, e.g. "Remote Desktop Manager Free" becomes
        /// "RemoteDesktopManagerFree".
        /// </summary>
        public string ApplicationNameNoSpace => this.ApplicationName.Replace(" ", "");

        public virtual string DefaultExtension => DEFAULT_EXTENSION;

        /// <summary>
        /// Built as base + "Layout" + assembly version with its dots removed + ".lyt", so each
        /// version gets its own default layout file; a version string such as 5.0 contributes 50.
        /// </summary>
        public string DefaultLayoutFileName => this.OptionBaseFileName + "Layout" + SystemManager.AssemblyVersion.Replace(".", "") + ".lyt";

        public virtual int HttpBrowserLinkerPort
        {
            get
            {
                int port = OptionManager.Options.HttpBrowserLinkerRDMPort;
                // Zero or negative option values count as unset and fall back to 19443; e.g. 0
                // gives 19443, while 8443 stays 8443.
                return port <= 0 ? 19443 : port;
            }
        }

        public virtual bool JumpSupported => true;

        public virtual string LicenseProductName
        {
            get
            {
                return RegistrationManager.IsFreeEdition ? "RDF: Remote Desktop Manager Free" : "Rem: Remote Desktop Manager";
            }
        }

        public virtual string LicenseProductVersion
        {
            get
            {
                return "5.0";
            }
        }

        public virtual string ManifestEnterpriseImage => string.Empty;

        public virtual string ManifestFreeImage => string.Empty;

        public string OptionExtensionFileName => this.OptionBaseFileName + ".ext";

        public string OptionFileName => this.OptionBaseFileName + ".cfg";

        public string OptionQuickToolbarFileName => this.OptionBaseFileName + ".qtb";

        public virtual string RegisterFreeHelpUrl => string.Empty;

        public virtual string RegistryApplicationPath => null;

        public virtual string RegistryPolicyPath => null;

        public string Tag => this.ApplicationTag;

        public virtual string TrackingCode
        {
            get
            {
                return RDM_FILTER;
            }
        }

        /// <summary>
        /// The result is a composite format string with a {0} placeholder for the caller to fill,
        /// e.g. "RDMLinux{0}.Exe=" for the tag RDMLinux, or "RDMLinuxFree{0}.Exe=" in the free
        /// edition.
        /// </summary>
        public string UpdateProgramExe => this.GetEditionTag(this.ApplicationTag) + "{0}.Exe=";

        public string UpdateProgramUrl => this.GetEditionTag(this.ApplicationTag) + "{0}.Url=";

        public string UpdateProgramVersion => this.GetEditionTag(this.ApplicationTag) + "{0}.Version=";

        public virtual string WebSiteBuy => UrlConsts.RDM_BUY;

        public virtual string WebSiteChangeHistory => null;

        public virtual string WebSiteDownload => "https://product.example/Home/Download";

        public virtual string WebSiteDownloadFree => "https://product.example/Home/DownloadFree";

        public virtual string WebSiteFeatures => null;

        public virtual string WebSiteFollowUs => null;

        public virtual string WebSiteFollowUsBlog => "https://blog.vendor.example";

        public virtual string WebSiteFollowUsFacebook => "https://facebook.vendor.example";

        public virtual string WebSiteFollowUsLinkedIn => "https://linkedin.vendor.example";

        public virtual string WebSiteFollowUsSpiceworks => "https://spice.vendor.example";

        public virtual string WebSiteFollowUsTwitter => "https://twitter.vendor.example";

        public virtual string WebSiteFollowUsYoutube => "https://youtube.vendor.example";

        public virtual string WebSiteForum => "http://forum.vendor.example";

        public virtual string WebSiteHelp => null;

        public virtual string WebSiteHome => "https://product.example";

        public virtual string WebSiteTranslationContribute
        {
            get
            {
                return "https://product.example/Home/Contribute";
            }
        }

        public virtual string WebSiteTranslationManager
        {
            get
            {
                return "https://translate.product.example/Sneunama.application";
            }
        }

        public virtual string WebSiteTrial => "https://product.example/Home/Trial";

        public virtual string WebSiteTwoFactorEmailHelp => null;

        public virtual string WebSiteTwoFactorHelp => null;

        public virtual string WebSiteTwoFactorSmsHelp => null;

        public virtual string WebSiteWelcome => "https://vendor.example";

        public virtual string WebSiteWhatsNew => "https://product.example/home/whatsnew";

        public virtual UserLicenseType UserLicenseType => UserLicenseType.MacEnterprise;

        /// <summary>
        /// The base rejects every connection type; subclasses override it to accept them.
        /// </summary>
        public virtual bool IsValidConnectionType(ConnectionType connectionType)
        {
            return false;
        }

        /// <summary>
        /// No-op by default; a subclass that sets file associations overrides it.
        /// </summary>
        public virtual void SetFileAssociation()
        {
        }

        /// <summary>
        /// In the free edition a null value is first turned into an empty string, passed through
        /// RemoveTraillingSlash, then suffixed with "Free"; otherwise the value comes back
        /// unchanged, null included. Called with no argument it yields "" or "Free", which lets
        /// callers splice the edition into a fixed string.
        /// </summary>
        protected string GetEditionTag(string value = "")
        {
            if (RegistrationManager.IsFreeEdition)
                return Daldevel.Utils.StringUtils.RemoveTraillingSlash(Daldevel.Utils.StringUtils.NullToEmpty(value)) + "Free";
            return value;
        }
    }
}
