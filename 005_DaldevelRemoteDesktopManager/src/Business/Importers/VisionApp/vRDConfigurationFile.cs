using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A visionapp Remote Desktop (.vrd) file: folders, and connections at its root.
    /// </summary>
    [Serializable]
    [XmlRoot("vRDConfigurationFile", Namespace = "", IsNullable = false)]
    public class vRDConfigurationFile
    {
        [XmlElement("Connection")]
        public FolderConnection[] Connections { get; set; }

        [XmlElement("Folder")]
        public Folder[] Items { get; set; }
    }
}
