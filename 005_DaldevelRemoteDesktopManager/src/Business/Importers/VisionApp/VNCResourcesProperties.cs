using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The VNCResourcesProperties fragment of a session list item: VNC resources settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class VNCResourcesProperties
    {
        public bool Clipboard { get; set; }

        public string CursorType { get; set; }

        public bool SwapMouseButtons { get; set; }

        public bool MouseButtonEmulation { get; set; }
    }
}
