using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The VNCExperienceProperties fragment of a session list item: VNC experience settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class VNCExperienceProperties
    {
        public string ColorDepth { get; set; }

        public bool ViewOnly { get; set; }

        public int CustomJpegQualityValue { get; set; }

        public int CustomCompressionValue { get; set; }
    }
}
