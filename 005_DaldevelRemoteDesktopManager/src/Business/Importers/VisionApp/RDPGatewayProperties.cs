using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The RDPGatewayProperties fragment of a session list item: RD gateway settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RDPGatewayProperties
    {
        public string CredentialsId { get; set; }

        public string Servername { get; set; }

        public string LogonType { get; set; }

        public string UsageType { get; set; }

        public bool BypassRDG { get; set; }
    }
}
