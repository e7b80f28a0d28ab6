using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A recently used entry: enough of it to list it again when the entry itself is gone.
    /// </summary>
    [Serializable]
    public class MRUConnection
    {
        public MRUConnection()
        {
        }

        public MRUConnection(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            ID = connection.ID;
            Name = connection.Name;
            Group = connection.Group;
            ConnectionType = connection.ConnectionType;
            Date = DateTime.Now;
        }

        public ConnectionType ConnectionType { get; set; }

        public DateTime Date { get; set; }

        public string Group { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A stand-in entry made from the stored ID, name, folder and type.
        /// </summary>
        public Connection CreateConnection()
        {
            return new Connection
            {
                ID = ID,
                Name = Name,
                Group = Group,
                ConnectionType = ConnectionType
            };
        }
    }
}
