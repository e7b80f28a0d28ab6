using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The VNCConnectionProperties fragment of a session list item: VNC connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class VNCConnectionProperties
    {
        public int Port { get; set; }

        public string Encoding { get; set; }

        public string AuthenticationMode { get; set; }

        public string ProxyIP { get; set; }

        public int ProxyPort { get; set; }
    }
}
