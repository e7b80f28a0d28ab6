namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretSummary {
        
        public int SecretId { get; set; }
        
        public string SecretName { get; set; }
        
        public string SecretTypeName { get; set; }
        
        public int SecretTypeId { get; set; }
        
        public int FolderId { get; set; }
    }
}
