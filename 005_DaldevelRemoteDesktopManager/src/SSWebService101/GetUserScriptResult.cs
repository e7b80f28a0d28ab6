namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    using System.Xml.Serialization;

    /// <summary>
    /// The answer of the Secret Server call that reads a user script.
    /// </summary>
    [XmlType(Namespace = "urn:thesecretserver.com")]
    public class GetUserScriptResult : WebServiceResult
    {
    }
}
