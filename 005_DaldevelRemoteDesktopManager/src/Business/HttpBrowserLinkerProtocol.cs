namespace Daldevel.RemoteDesktopManager.Business
{
    internal delegate void RequestHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://tempuri.org/")]
    public enum PasswordQueryFormat
    {
        Exact,

        Regexp,
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void GetPasswordCompletedEventHandler(object sender, GetPasswordCompletedEventArgs e);
}
