using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The RDPLocalResourcesProperties fragment of a session list item: RDP local resources settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RDPLocalResourcesProperties
    {
        public bool ClipBoard { get; set; }

        public bool LocalDrives { get; set; }

        public bool Printer { get; set; }

        public bool Serial { get; set; }

        public bool PlugAndPlayDevices { get; set; }

        public bool SmartCard { get; set; }

        public string KeyboardMode { get; set; }

        public string RemoteAudioRecording { get; set; }

        public string RemoteAudioPlayback { get; set; }
    }
}
