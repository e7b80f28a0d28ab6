namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class WebServiceResult {
        
        public string[] Errors { get; set; }
    }
}
