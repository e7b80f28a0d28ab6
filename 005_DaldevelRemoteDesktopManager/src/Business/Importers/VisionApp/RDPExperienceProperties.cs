using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The RDPExperienceProperties fragment of a session list item: RDP experience settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RDPExperienceProperties
    {
        public bool SmartSizing { get; set; }

        public bool DesktopComposition { get; set; }

        public bool FontSmoothing { get; set; }

        public bool BitmapCaching { get; set; }

        public bool DesktopBackground { get; set; }

        public bool ShowContentsWhileDraging { get; set; }

        public bool VisualStyles { get; set; }

        public string ColorDepth { get; set; }
    }
}
