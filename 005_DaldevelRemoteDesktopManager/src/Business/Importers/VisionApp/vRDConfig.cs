using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A visionapp Remote Desktop configuration file: its connections, folders and the table that files them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class vRDConfig
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("Connection", IsNullable = false)]
        public vRDConfigConnectionsConnection[] Connections { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Folder", IsNullable = false)]
        public vRDConfigFoldersFolder[] Folders { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable = false)]
        public vRDConfigIndexTableItem[] IndexTable { get; set; }
    }
}
