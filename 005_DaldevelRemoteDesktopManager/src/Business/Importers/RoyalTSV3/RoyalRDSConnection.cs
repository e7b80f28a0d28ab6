using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A remote desktop connection.
    /// </summary>
    [Serializable]
    public class RoyalRDSConnection : RoyalBase
    {
        public string AllowDesktopComposition { get; set; }

        public string AllowFontSmoothing { get; set; }

        public string AllowThemes { get; set; }

        public string AllowWallpaper { get; set; }

        public string AudioRedirectionMode { get; set; }

        public string BitmapPersistence { get; set; }

        public string ColorDepth { get; set; }

        public string ConnectToAdministerOrConsole { get; set; }

        public string DesktopHeight { get; set; }

        public string DesktopWidth { get; set; }

        public string DisplayMode { get; set; }

        public string Drives { get; set; }

        public string EnableWindowsKey { get; set; }

        public string PhysicalAddress { get; set; }

        public string RDPPort { get; set; }

        public string RedirectClipboard { get; set; }

        public string RedirectDevices { get; set; }

        public string RedirectDirectX { get; set; }

        public string RedirectDrives { get; set; }

        public string RedirectPorts { get; set; }

        public string RedirectPrinters { get; set; }

        public string RedirectSmartCards { get; set; }

        public string SmartSizing { get; set; }

        public string StartProgram { get; set; }

        public string URI { get; set; }

        public string WorkDir { get; set; }
    }
}
