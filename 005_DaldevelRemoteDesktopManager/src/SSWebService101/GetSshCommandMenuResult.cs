namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    using System.Xml.Serialization;

    /// <summary>
    /// The answer of the Secret Server call that reads an SSH command menu.
    /// </summary>
    [XmlType(Namespace = "urn:thesecretserver.com")]
    public class GetSshCommandMenuResult : WebServiceResult
    {
    }
}
