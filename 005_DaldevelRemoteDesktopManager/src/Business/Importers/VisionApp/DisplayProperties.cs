using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The DisplayProperties fragment of a session list item: display settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class DisplayProperties
    {
        public bool ShowInTab { get; set; }

        public int Monitor { get; set; }

        public int ResolutionX { get; set; }

        public int ResolutionY { get; set; }
    }
}
