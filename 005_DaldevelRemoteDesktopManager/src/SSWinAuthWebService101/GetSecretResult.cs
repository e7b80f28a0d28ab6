namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetSecretResult {
        
        public string[] Errors { get; set; }
        
        public Secret Secret { get; set; }
    }
}
