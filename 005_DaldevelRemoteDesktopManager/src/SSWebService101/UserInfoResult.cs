namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class UserInfoResult {
        
        public string[] Errors { get; set; }
        
        public int UserId { get; set; }
    }
}
