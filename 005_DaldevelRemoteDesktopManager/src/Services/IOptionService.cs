/*
 * Service contract over application options: it exposes an IOption object, an OptionExtension and
 * many typed settings, plus calls to load defaults, load, save and back up option files.
 * Before-save callbacks can be registered for the extension, and debug levels can be checked one
 * at a time.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Options;
    using System;

    public interface IOptionService : IService
    {
        bool AllowTabArrangement { get; }

        bool AllowTabUndocking { get; }

        bool CheckForUpdateIncludeBeta { get; }

        AutoUpdateType CheckForUpdateType { get; }

        int CommandLineCodePage { get; }

        /// <summary>
        /// This property is settable, as are the copy, multi-thread loading, passport and software
        /// renewal notification, ping and host selection settings; the rest are read-only through
        /// this contract.
        /// </summary>
        string[] ConnectionStatusReportSelectedStatusIDs { get; set; }

        ConnectionCopyParameters CopyOptionParameters { get; set; }

        bool CopyOptionResolveVariables { get; set; }

        FtpApplication DefaultFtpApplication { get; }

        WebBrowserApplication DefaultLogMeInApplication { get; }

        bool DefaultOpenEmbedded { get; }

        VNCType DefaultVNCApplication { get; }

        VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; }

        WebBrowserApplication DefaultWebBrowserApplication { get; }

        bool DisableAppleScript { get; }

        bool DisableExecuteTypingMacroBalloon { get; }

        bool DisableFooterMac { get; }

        bool DisableMultiThreadLoading { get; set; }

        bool DisableRibbonMac { get; }

        FreeRDPCodecLevel FreeRDPCodecLevel { get; }

        FreeRDPGatewayTransport FreeRDPGatewayTransport { get; }

        string GoogleAuthenticatorAccountNameOverride { get; }

        string HttpBrowserLinkerApplicationKey { get; }

        int LogMeInProcessTime { get; }

        int MRUPasswordPatternMaxItem { get; }

        int NotificationExpiringDays { get; }

        int NotificationExpiringPassportDays { get; set; }

        int NotificationExpiringSoftwareRenewalDays { get; set; }

        int NotificationExpiringWarrantyDays { get; }

        OfflineSecurity OfflineSecurity { get; }

        OptionExtension OptionExtension { get; }

        IOption Options { get; }

        /// <summary>
        /// Because the flag is settable, callers can set or reset the loaded state themselves, not
        /// only through LoadOptions.
        /// </summary>
        bool OptionsLoaded { get; set; }

        PingConnectionMethod PingConnectionMethod { get; set; }

        /// <summary>
        /// A plain int; this contract does not state a unit for it.
        /// </summary>
        int PingTimeout { get; set; }

        string RDPApplicationPathOverride { get; }

        ScreenConnectVersion ScreenConnectVersion { get; }

        HostValue SelectHostByOption { get; set; }

        int ServicesSearchTimeout { get; }

        bool ShowTabsOnUndockedWindows { get; }

        /// <summary>
        /// The callback is an EventHandler, so it receives the usual sender and EventArgs pair.
        /// </summary>
        void AddBeforeSaveAllOptionExtension(EventHandler beforeSaveAllOptionExtension);

        void BackupCurrentOptionFileName();

        /// <summary>
        /// Checks one DebugLevel and answers with a bool for that level.
        /// </summary>
        bool IsDebugLevel(DebugLevel level);

        void LoadDefaultOption();

        void LoadOptions();

        void SaveOptionExtension();

        /// <summary>
        /// forceSave defaults to false, so SaveOptions() behaves the same as SaveOptions(false).
        /// </summary>
        void SaveOptions(bool forceSave = false);
    }
}
