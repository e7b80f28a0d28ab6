namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class FileDownloadResult {
        
        public string[] Errors { get; set; }
        
        public byte[] FileAttachment { get; set; }
    }
}
