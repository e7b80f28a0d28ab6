namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    using System.Xml.Serialization;

    /// <summary>
    /// The answer of a Secret Server web service call that returns no data: the errors, if any.
    /// </summary>
    [XmlType(Namespace = "urn:thesecretserver.com")]
    public class WebServiceResult
    {
        public string[] Errors { get; set; }
    }
}
