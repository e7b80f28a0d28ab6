using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The AssignedCredentialsProperties fragment of a session list item: credentials assigned to a connection.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class AssignedCredentialsProperties
    {
        public string CredentialsId { get; set; }

        public bool SSO { get; set; }
    }
}
