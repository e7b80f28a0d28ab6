namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretError {
        
        public string ErrorCode { get; set; }
        
        public string ErrorMessage { get; set; }
    }
}
