using System;
using System.Data;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A vault (repository) of a data source: its name, image and settings.
    /// </summary>
    public class RepositoryEntity
    {
        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public Guid ID { get; set; }

        public string IDString => ID.ToString();

        public byte[] ImageBytes { get; set; }

        public string ImageName { get; set; }

        public bool IsAllowedOffline { get; set; } = true;

        /// <summary>
        /// The vault's own image when it has one, else the vault glyph.
        /// </summary>
        public Image LargeImage => GetImage(32) ?? ImageResources.GetSvgLargeImage(SvgNames.Vault, ImagePaletteType.Neutral);

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUserName { get; set; }

        public string Name { get; set; }

        public RepositorySettings RepositorySettings { get; set; } = new RepositorySettings();

        public Image SmallImage => GetImage(16) ?? ImageResources.GetSvgSmallImage(SvgNames.Vault, ImagePaletteType.Neutral);

        /// <summary>
        /// The object the vault was read from, when it came from another kind of store (not kept
        /// with the vaults saved for offline use).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object Tag { get; set; }

        /// <summary>
        /// Reads a row of the Repository table; the columns a query leaves out keep their defaults.
        /// </summary>
        public static RepositoryEntity ToEntity(DataRow row)
        {
            var entity = new RepositoryEntity();
            if (row == null)
            {
                return entity;
            }

            var columns = row.Table.Columns;
            entity.ID = new Guid(row["ID"].ToString());
            entity.Name = row["Name"] as string;
            if (columns.Contains("Description")) entity.Description = row["Description"] as string;
            if (columns.Contains("ImageBytes")) entity.ImageBytes = row["ImageBytes"] as byte[];
            if (columns.Contains("ImageName")) entity.ImageName = row["ImageName"] as string;
            if (columns.Contains("IsAllowedOffline") && row["IsAllowedOffline"] != DBNull.Value) entity.IsAllowedOffline = Convert.ToBoolean(row["IsAllowedOffline"]);
            if (columns.Contains("RepositorySettings")) entity.RepositorySettings = RepositorySettings.FromXML(row["RepositorySettings"] as string);
            if (columns.Contains("CreationDate") && row["CreationDate"] != DBNull.Value) entity.CreationDate = Convert.ToDateTime(row["CreationDate"]);
            if (columns.Contains("ModifiedDate") && row["ModifiedDate"] != DBNull.Value) entity.ModifiedDate = Convert.ToDateTime(row["ModifiedDate"]);
            if (columns.Contains("ModifiedUserName")) entity.ModifiedUserName = row["ModifiedUserName"] as string;
            if (columns.Contains("ModifiedLoggedUserName")) entity.ModifiedLoggedUserName = row["ModifiedLoggedUserName"] as string;
            return entity;
        }

        /// <summary>
        /// Reads the current record of a vault lookup (ID, Name, ImageBytes, ImageName,
        /// IsAllowedOffline, RepositorySettings, by name); the columns the query leaves out keep
        /// their defaults. The ID may come as a Guid, a string or bytes, depending on the engine.
        /// </summary>
        public static RepositoryEntity FromDataReader(IDataRecord record)
        {
            var entity = new RepositoryEntity();
            if (record == null)
            {
                return entity;
            }

            object Read(string name)
            {
                for (int i = 0; i < record.FieldCount; i++)
                {
                    if (string.Equals(record.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    {
                        var value = record.GetValue(i);
                        return value == DBNull.Value ? null : value;
                    }
                }

                return null;
            }

            var id = Read("ID");
            if (id is Guid guid) entity.ID = guid;
            else if (id is byte[] bytes && bytes.Length == 16) entity.ID = new Guid(bytes);
            else if (id != null && Guid.TryParse(id.ToString(), out var parsed)) entity.ID = parsed;
            entity.Name = Read("Name") as string;
            entity.Description = Read("Description") as string;
            entity.ImageBytes = Read("ImageBytes") as byte[];
            entity.ImageName = Read("ImageName") as string;
            var allowed = Read("IsAllowedOffline");
            if (allowed != null) entity.IsAllowedOffline = Convert.ToBoolean(allowed);
            var settings = Read("RepositorySettings") as string;
            if (settings != null) entity.RepositorySettings = RepositorySettings.FromXML(settings);
            var created = Read("CreationDate");
            if (created != null) entity.CreationDate = Convert.ToDateTime(created);
            var modified = Read("ModifiedDate");
            if (modified != null) entity.ModifiedDate = Convert.ToDateTime(modified);
            entity.ModifiedUserName = Read("ModifiedUserName") as string;
            entity.ModifiedLoggedUserName = Read("ModifiedLoggedUserName") as string;
            return entity;
        }

        public RepositoryEntity Clone()
        {
            var clone = (RepositoryEntity)MemberwiseClone();
            clone.RepositorySettings = RepositorySettings?.Clone();
            return clone;
        }

        public override string ToString()
        {
            return Name;
        }

        private Image GetImage(int size)
        {
            return ImageBytes == null || ImageBytes.Length == 0 ? null : ImageManager.GetImageFromImageBytes(ImageBytes, size);
        }
    }
}
