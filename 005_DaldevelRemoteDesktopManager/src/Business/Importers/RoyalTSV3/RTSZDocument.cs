using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A Royal TS 3 document: a flat list of objects of every kind.
    /// </summary>
    [Serializable]
    [XmlRoot("RTSZDocument", Namespace = "", IsNullable = false)]
    public class RTSZDocument
    {
        [XmlElement("RoyalCredential", typeof(RoyalCredential))]
        [XmlElement("RoyalDocument", typeof(RoyalDocument))]
        [XmlElement("RoyalFolder", typeof(RoyalFolder))]
        [XmlElement("RoyalRDSConnection", typeof(RoyalRDSConnection))]
        [XmlElement("RoyalSSHConnection", typeof(RoyalSSHConnection))]
        [XmlElement("RoyalSecureGateway", typeof(RoyalSecureGateway))]
        [XmlElement("RoyalVNCConnection", typeof(RoyalVNCConnection))]
        [XmlElement("RoyalWebConnection", typeof(RoyalWebConnection))]
        public RoyalBase[] Items { get; set; } = new RoyalBase[0];
    }
}
