using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A folder of a .vrd file, with its connections and subfolders.
    /// </summary>
    [Serializable]
    public class Folder
    {
        [XmlElement("Connection")]
        public FolderConnection[] Connection { get; set; }

        [XmlElement("Folder")]
        public Folder[] Folder1 { get; set; }

        public string Name { get; set; }
    }
}
