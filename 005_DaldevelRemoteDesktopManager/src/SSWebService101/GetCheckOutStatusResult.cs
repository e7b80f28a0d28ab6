namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetCheckOutStatusResult {
        
        public string[] Errors { get; set; }
        
        public bool IsCheckedOut { get; set; }
        
        public int CheckOutUserId { get; set; }
        
        public string CheckOutUserDisplayName { get; set; }
        
        public int CheckOutMinutesRemaining { get; set; }
    }
}
