using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The token information kept with a login in the login history. SafeSessionKey is the
    /// encrypted session key as hexadecimal; the other parts are kept as they were read, so that
    /// writing the entity back loses nothing.
    /// </summary>
    public class RDMOTokenInfoEntity
    {
        public string SafeSessionKey { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] OtherAttributes { get; set; }

        [XmlAnyElement]
        public XmlElement[] OtherElements { get; set; }
    }
}
