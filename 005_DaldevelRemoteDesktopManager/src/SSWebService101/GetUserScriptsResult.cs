namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    using System.Xml.Serialization;

    /// <summary>
    /// The answer of the Secret Server call that reads the user scripts.
    /// </summary>
    [XmlType(Namespace = "urn:thesecretserver.com")]
    public class GetUserScriptsResult : WebServiceResult
    {
    }
}
