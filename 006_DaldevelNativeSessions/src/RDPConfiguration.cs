/*
 * Holds the settings for one RDP connection as a flat set of auto-properties with no logic,
 * validation or defaults of its own. Every value stays at its type default until set, so strings
 * and RedirectedDrives start as null, numbers at zero and flags at false. Typed members such as
 * RDPScreenSizingMode, ScreenSize, AuthentificationLevel, the gateway usage enums and RDPType come
 * from the imported namespaces.
 */
using System;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Plain mutable data holder; any setter can be called in any order, and no member reads or
    /// adjusts another.
    /// </summary>
    public class RDPConfiguration
    {
        public String Host { get; set; }
        /// <summary>
        /// Signed Int32, so zero or negative values are accepted as given; nothing here restricts
        /// the range.
        /// </summary>
        public Int32 Port { get; set; }
        public String Username { get; set; }
        public String Domain { get; set; }
        /// <summary>
        /// Kept as a plain managed string, like GatewayPassword below.
        /// </summary>
        public String Password { get; set; }
        public Int32 CodecLevel { get; set; }
        public Int32 ScreenColor { get; set; }
        public Boolean UseNLA { get; set; }
        public Boolean UseTLS { get; set; }
        public Boolean PromptCredentialOnce { get; set; }
        public RDPScreenSizingMode ScreenSizingMode { get; set; }
        public ScreenSize ScreenSize { get; set; }
        public Int32 Height { get; set; }
        public Int32 Width { get; set; }
        public Boolean SmartSizing { get; set; }
        public Boolean AlwaysPromptCredential { get; set; }
        public Boolean UseConsoleMode { get; set; }
        public Boolean UseRestrictAdminMode { get; set; }
        public Boolean RedirectAudioCapture { get; set; }
        public Int32 RedirectAudio { get; set; }
        public String PreConnectionBlob { get; set; }
        public Boolean RedirectPrinters { get; set; }
        public Boolean RedirectSerialPorts { get; set; }
        public Boolean RedirectHardDrives { get; set; }
        public Boolean RedirectAllDrives { get; set; }
        public Boolean RedirectHomeFolder { get; set; }
        public Boolean RedirectSpecificFolders { get; set; }
        /// <summary>
        /// Stores the array reference as passed, so later edits to that same array are visible
        /// through this property.
        /// </summary>
        public String[] RedirectedDrives { get; set; }
        public Boolean RedirectClipboard { get; set; }
        public Boolean RedirectSmartCards { get; set; }
        public Int32 KeyboardLayoutID { get; set; }
        public Boolean SendUnicode { get; set; }
        public Boolean UseAlternateShell { get; set; }
        public Boolean UseSeamlessMode { get; set; }
        public Boolean UseExecuteAfterLogin { get; set; }
        public String AlternateShell { get; set; }
        public String ShellWorkingDirectory { get; set; }
        public String RemoteApplicationProgram { get; set; }
        public String RemoteApplicationCmdLine { get; set; }
        public String AfterLoginProgram { get; set; }
        /// <summary>
        /// Int32 with no unit or range enforced here; zero is the default until set.
        /// </summary>
        public Int32 AfterLoginDelay { get; set; }
        public Boolean DisableWallpaper { get; set; }
        public Boolean AllowFontSmoothing { get; set; }
        public Boolean AllowDesktopComposition { get; set; }
        public Boolean EnableBitmapCache { get; set; }
        public Boolean DisableFullWindowDrag { get; set; }
        public Boolean DisableMenuAnims { get; set; }
        public Boolean DisableThemes { get; set; }
        public String LoadBalancingInfo { get; set; }
        public AuthentificationLevel AuthentificationLevel { get; set; }
        public String GatewayHostname { get; set; }
        /// <summary>
        /// Unsigned, unlike Port, so it can't hold a negative value.
        /// </summary>
        public UInt32 GatewayPort { get; set; }
        public String GatewayUsername { get; set; }
        public String GatewayPassword { get; set; }
        public String GatewayDomain { get; set; }
        public Boolean GatewayBypassLocal { get; set; }
        public Boolean OpenGatewayIfNoPing { get; set; }
        public RDPGatewayProfileUsageMethod GatewayProfileUsageMethod { get; set; }
        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }
        public String HyperVInstance { get; set; }
        public Boolean UseEnhancedMode { get; set; }
        public RDPType RDPType { get; set; }
    }
}
