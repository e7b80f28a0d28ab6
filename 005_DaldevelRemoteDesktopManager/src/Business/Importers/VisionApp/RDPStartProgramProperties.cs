using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The RDPStartProgramProperties fragment of a session list item: RDP start program settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RDPStartProgramProperties
    {
        public bool StartProgram { get; set; }

        public string ExecutablePath { get; set; }

        public string StartFolder { get; set; }
    }
}
