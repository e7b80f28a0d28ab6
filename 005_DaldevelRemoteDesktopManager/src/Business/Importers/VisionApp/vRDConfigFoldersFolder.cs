using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A folder of a visionapp Remote Desktop configuration.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class vRDConfigFoldersFolder
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
