using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// An entry of the index table of a visionapp Remote Desktop configuration: an item and the folder it is in.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class vRDConfigIndexTableItem
    {
        public int Id { get; set; }

        public int ParentItemId { get; set; }
    }
}
