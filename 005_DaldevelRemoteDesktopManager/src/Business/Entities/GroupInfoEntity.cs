using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A user group (security group) of a data source, with the rights the current user has on it.
    /// </summary>
    public class GroupInfoEntity
    {
        public bool Add { get; set; }

        public string CreatedByLoggedUserName { get; set; }

        public string CreatedByUserName { get; set; }

        public DateTime CreationDate { get; set; }

        public bool Delete { get; set; }

        public string Description { get; set; }

        public bool Edit { get; set; }

        public Guid ID { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUserName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name the group had when it was read, so that a renamed group can still be found.
        /// </summary>
        [XmlIgnore]
        public string OriginalName { get; set; }

        [XmlIgnore]
        public Image SmallImage => ImageResources.GetSvgSmallImage(SvgNames.Group, ImagePaletteType.Folder);

        public bool View { get; set; }

        public static GroupInfoEntity ToEntity(DataRow row)
        {
            var entity = new GroupInfoEntity();
            entity.FromDataRow(row);
            entity.OriginalName = entity.Name;
            return entity;
        }

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(GroupInfoEntity)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
