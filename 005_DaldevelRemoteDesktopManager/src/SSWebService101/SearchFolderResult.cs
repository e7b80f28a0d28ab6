namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SearchFolderResult {
        
        public string[] Errors { get; set; }
        
        public Folder[] Folders { get; set; }
    }
}
