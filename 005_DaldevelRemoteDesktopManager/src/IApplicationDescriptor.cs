/*
 * Describes one application build to the rest of the program: name variants, icons, product and
 * licensing identity, platform, option and layout file names, registry paths, update feeds and
 * many web links. All properties are read-only. The two methods check whether a ConnectionType is
 * valid for this application and set the file association.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager
{
    public interface IApplicationDescriptor
    {
        IImage ApplicationIcon { get; }
        IImage ApplicationLarge { get; }
        string ApplicationName { get; }
        string ApplicationNameNoSpace { get; }
        IImage ApplicationSmall { get; }
        string ApplicationTag { get; }
        IImage ApplicationTrayIcon { get; }
        ApplicationType ApplicationType { get; }
        string ChangeHistoryUpdateBetaUrl { get; }
        string ChangeHistoryUpdateUrl { get; }
        ApplicationSource ClientApplication { get; }
        ApplicationPlatform ClientPlatform { get; }
        IImage DashboardApplicationLarge { get; }
        string DefaultExtension { get; }
        /// <summary>
        /// DefaultFilter and ImportFilter are string arrays rather than single strings, so an
        /// implementation can supply several entries.
        /// </summary>
        string[] DefaultFilter { get; }
        string DefaultLayoutFileName { get; }
        string ExecutableName { get; }
        /// <summary>
        /// Held as an int, though valid TCP ports only run from 0 to 65535.
        /// </summary>
        int HttpBrowserLinkerPort { get; }
        string[] ImportFilter { get; }
        /// <summary>
        /// The only member taking an argument: callers pass a ConnectionType and get back whether
        /// this application accepts it.
        /// </summary>
        bool IsValidConnectionType(ConnectionType connectionType);
        bool JumpSupported { get; }
        string LicenseProductName { get; }
        string LicenseProductVersion { get; }
        string LocalApplicationSubDirectory { get; }
        string ManifestEnterpriseImage { get; }
        string ManifestFreeImage { get; }
        /// <summary>
        /// The option-related names are split into base, extension, full, layout and quick-toolbar
        /// file names, each a separate read-only string.
        /// </summary>
        string OptionBaseFileName { get; }
        string OptionExtensionFileName { get; }
        string OptionFileName { get; }
        string OptionLayoutFileName { get; }
        string OptionQuickToolbarFileName { get; }
        /// <summary>
        /// Uses the fully qualified Business.ProductLicense.ProductNames type, since its namespace
        /// is not imported here.
        /// </summary>
        Business.ProductLicense.ProductNames Product { get; }
        string RegisterFreeHelpUrl { get; }
        string RegistryApplicationPath { get; }
        string RegistryPolicyPath { get; }
        string Tag { get; }
        string TrackingCode { get; }
        string TrackingWebSite { get; }
        /// <summary>
        /// Update feeds and change histories each come as a regular and a beta URL.
        /// </summary>
        string UpdateFeedBetaUrl { get; }
        string UpdateFeedUrl { get; }
        string UpdateProgramExe { get; }
        string UpdateProgramUrl { get; }
        string UpdateProgramVersion { get; }
        string WebSiteBuy { get; }
        string WebSiteChangeHistory { get; }
        string WebSiteDownload { get; }
        string WebSiteDownloadFree { get; }
        string WebSiteFeatures { get; }
        string WebSiteFollowUs { get; }
        string WebSiteFollowUsBlog { get; }
        string WebSiteFollowUsFacebook { get; }
        string WebSiteFollowUsLinkedIn { get; }
        string WebSiteFollowUsSpiceworks { get; }
        string WebSiteFollowUsTwitter { get; }
        string WebSiteFollowUsYoutube { get; }
        string WebSiteForum { get; }
        string WebSiteHelp { get; }
        string WebSiteHome { get; }
        string WebSiteTranslationContribute { get; }
        string WebSiteTranslationManager { get; }
        string WebSiteTrial { get; }
        string WebSiteTwoFactorEmailHelp { get; }
        string WebSiteTwoFactorHelp { get; }
        string WebSiteTwoFactorSmsHelp { get; }
        string WebSiteWhatsNew { get; }
        /// <summary>
        /// Takes no arguments and returns nothing, so callers get no result back from it.
        /// </summary>
        void SetFileAssociation();
    }
}
