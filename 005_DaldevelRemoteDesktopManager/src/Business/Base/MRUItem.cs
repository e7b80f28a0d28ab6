using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Base
{
    /// <summary>
    /// The recently used entries of one data source, newest first.
    /// </summary>
    [Serializable]
    public class MRUItem
    {
        public Guid DataSourceID { get; set; }

        /// <summary>
        /// The list as an array, the form in which it is saved.
        /// </summary>
        public MRUConnection[] MRUConnectionArray
        {
            get
            {
                return MRUConnections.ToArray();
            }
            set
            {
                MRUConnections = new List<MRUConnection>(value ?? new MRUConnection[0]);
            }
        }

        [XmlIgnore]
        public List<MRUConnection> MRUConnections { get; private set; } = new List<MRUConnection>();

        /// <summary>
        /// Puts the entry first, as used now.
        /// </summary>
        public void Add(Connection connection)
        {
            MRUConnections.Insert(0, new MRUConnection(connection));
        }

        public void Clear()
        {
            MRUConnections.Clear();
        }

        public void Remove(Guid connectionID)
        {
            MRUConnections.RemoveAll(c => c.ID == connectionID);
        }
    }
}
