using System;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A folder of favorites: the IDs of its entries (lowercase GUID strings, kept in IDList
    /// separated by ';') and a payload per entry.
    /// </summary>
    [Serializable]
    public class FavoriteFolder : ICustomConnectionFolder
    {
        public FavoriteFolder()
        {
        }

        /// <summary>
        /// A folder at the root (no parent group).
        /// </summary>
        public FavoriteFolder(string name)
            : this(string.Empty, name)
        {
        }

        public FavoriteFolder(string group, string name)
        {
            Group = group;
            Name = name;
        }

        public string Group { get; set; }

        public string IDList { get; set; } = string.Empty;

        /// <summary>
        /// IDList as an array.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string[] IDs
        {
            get
            {
                return string.IsNullOrEmpty(IDList) ? new string[0] : IDList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            set
            {
                IDList = string.Join(";", value ?? new string[0]);
            }
        }

        public string Name { get; set; }

        public FavoritePayload[] Payloads { get; set; } = new FavoritePayload[0];

        /// <summary>
        /// Adds the entry once, with its payload.
        /// </summary>
        public void Add(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            var id = ToID(connection);
            if (!IDs.Contains(id))
            {
                IDs = IDs.Concat(new[] { id }).ToArray();
            }

            UpdatePayload(connection);
        }

        /// <summary>
        /// A stand-in entry made from the payload of the ID; null when there is none.
        /// </summary>
        public Connection CreateFromPayload(string id)
        {
            var payload = Payloads.FirstOrDefault(p => string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase));
            if (payload == null || !Guid.TryParse(payload.ID, out var guid))
            {
                return null;
            }

            return new Connection
            {
                ID = guid,
                Name = payload.Name,
                Group = payload.Group,
                ConnectionType = payload.ConnectionType,
                ConnectionSubType = payload.ConnectionSubType,
                RepositoryID = payload.RepositoryID
            };
        }

        public void Remove(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            var id = ToID(connection);
            IDs = IDs.Where(i => !string.Equals(i, id, StringComparison.OrdinalIgnoreCase)).ToArray();
            Payloads = Payloads.Where(p => !string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Brings the entry's payload up to date; true when it changed.
        /// </summary>
        public bool UpdatePayload(Connection connection)
        {
            var id = ToID(connection);
            var payload = Payloads.FirstOrDefault(p => string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase));
            if (payload == null)
            {
                payload = new FavoritePayload { ID = id };
                Payloads = Payloads.Concat(new[] { payload }).ToArray();
            }
            else if (payload.Name == connection.Name && payload.Group == connection.Group && payload.ConnectionType == connection.ConnectionType
                && payload.ConnectionSubType == connection.ConnectionSubType && payload.RepositoryID == connection.RepositoryID)
            {
                return false;
            }

            payload.Name = connection.Name;
            payload.Group = connection.Group;
            payload.ConnectionType = connection.ConnectionType;
            payload.ConnectionSubType = connection.ConnectionSubType;
            payload.RepositoryID = connection.RepositoryID;
            return true;
        }

        private static string ToID(Connection connection)
        {
            return connection.ID.ToString().ToLowerInvariant();
        }
    }
}
