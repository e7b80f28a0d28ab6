namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretItem {
        
        public string Value { get; set; }
        
        public int? Id { get; set; }
        
        public string FieldName { get; set; }
        
        public bool IsFile { get; set; }
        
        public bool IsPassword { get; set; }
    }
}
