using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The TelnetConnectionProperties fragment of a session list item: Telnet connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class TelnetConnectionProperties
    {
        public int Port { get; set; }

        public string PuTTYSession { get; set; }
    }
}
