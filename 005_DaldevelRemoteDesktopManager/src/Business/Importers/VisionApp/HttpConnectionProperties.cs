using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The HttpConnectionProperties fragment of a session list item: web connection settings.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class HttpConnectionProperties
    {
        public string BrowserType { get; set; }
    }
}
