namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class Folder {
        
        public int Id { get; set; }
        
        public string Name { get; set; }
        
        public int ParentFolderId { get; set; }
    }
}
