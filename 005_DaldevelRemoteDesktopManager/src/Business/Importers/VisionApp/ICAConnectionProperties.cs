using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The ICAConnectionProperties fragment of a session list item: Citrix ICA connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ICAConnectionProperties
    {
        public int Port { get; set; }

        public bool Compression { get; set; }

        public string ColorDepth { get; set; }

        public string Encryption { get; set; }
    }
}
