using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The RDPConnectionProperties fragment of a session list item: RDP connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RDPConnectionProperties
    {
        public int Port { get; set; }
    }
}
