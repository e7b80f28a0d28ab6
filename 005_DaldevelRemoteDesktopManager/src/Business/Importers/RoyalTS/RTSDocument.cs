using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTS
{
    /// <summary>
    /// A Royal TS 1 document: categories of remote desktop connections. Level tells how its
    /// passwords are protected.
    /// </summary>
    [Serializable]
    [XmlRoot("RTSDocument", Namespace = "", IsNullable = false)]
    public class RTSDocument
    {
        [XmlArrayItem("RTSCategory", IsNullable = false)]
        public RTSDocumentCategoriesRTSCategory[] Categories { get; set; }

        public string Level { get; set; }
    }
}
