using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTS
{
    /// <summary>
    /// A category of a Royal TS 1 document and its connections.
    /// </summary>
    [Serializable]
    public class RTSDocumentCategoriesRTSCategory
    {
        public string CategoryName { get; set; }

        [XmlArrayItem("RTSConnection", IsNullable = false)]
        public RTSDocumentCategoriesRTSCategoryConnectionsRTSConnection[] Connections { get; set; } = new RTSDocumentCategoriesRTSCategoryConnectionsRTSConnection[0];
    }
}
