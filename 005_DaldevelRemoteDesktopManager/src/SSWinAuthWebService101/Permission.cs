namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class Permission {
    }
}
