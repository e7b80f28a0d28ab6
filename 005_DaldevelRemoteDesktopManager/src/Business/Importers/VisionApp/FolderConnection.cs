using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A remote desktop connection of a .vrd file; every value is kept as the text the file holds.
    /// </summary>
    [Serializable]
    public class FolderConnection
    {
        public string Audio { get; set; }

        public string BitmapCaching { get; set; }

        public string Clipboard { get; set; }

        public string ColorDepth { get; set; }

        public string Console { get; set; }

        public string Description { get; set; }

        public string KeyboardMode { get; set; }

        public string LocalDrives { get; set; }

        public string Name { get; set; }

        public string Port { get; set; }

        public string Printer { get; set; }

        public string ResolutionX { get; set; }

        public string ResolutionY { get; set; }

        public string SeparateWindow { get; set; }

        public string Serial { get; set; }

        public string ServerName { get; set; }

        public string SmartCard { get; set; }
    }
}
