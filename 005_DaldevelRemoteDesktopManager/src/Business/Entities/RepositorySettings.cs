using System.IO;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The settings a vault keeps with it, stored as XML in the RepositorySettings column.
    /// </summary>
    public class RepositorySettings
    {
        /// <summary>
        /// Hash of the vault's own password; empty when the vault has none.
        /// </summary>
        public byte[] MasterPasswordHash { get; set; } = new byte[0];

        /// <summary>
        /// Empty or unreadable XML gives default settings.
        /// </summary>
        public static RepositorySettings FromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new RepositorySettings();
            }

            try
            {
                using (var reader = new StringReader(xml))
                {
                    return (RepositorySettings)new XmlSerializer(typeof(RepositorySettings)).Deserialize(reader) ?? new RepositorySettings();
                }
            }
            catch (System.InvalidOperationException)
            {
                return new RepositorySettings();
            }
        }

        public RepositorySettings Clone()
        {
            return new RepositorySettings { MasterPasswordHash = (byte[])MasterPasswordHash?.Clone() };
        }

        public string ToXML()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(RepositorySettings)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
