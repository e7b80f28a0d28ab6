namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SearchSecretsResult {
        
        public string[] Errors { get; set; }
        
        public SecretSummary[] SecretSummaries { get; set; }
    }
}
