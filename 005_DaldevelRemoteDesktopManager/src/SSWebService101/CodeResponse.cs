namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class CodeResponse {
        
        public string ErrorCode { get; set; }
        
        public string Comment { get; set; }
    }
}
