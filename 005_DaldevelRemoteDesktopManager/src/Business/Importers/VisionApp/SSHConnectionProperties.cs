using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The SSHConnectionProperties fragment of a session list item: SSH connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class SSHConnectionProperties
    {
        public int Port { get; set; }

        public string PuTTYSession { get; set; }
    }
}
