namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class Secret {
        
        public int Id { get; set; }
        
        public string Name { get; set; }
        
        public SecretItem[] Items { get; set; }
    }
}
