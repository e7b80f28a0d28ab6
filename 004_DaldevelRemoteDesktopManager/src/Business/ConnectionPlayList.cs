using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A named list of entries opened one after the other, with a wait between them. Stored as
    /// XML, one file per list (see PlayListManager).
    /// </summary>
    [Serializable]
    public class ConnectionPlayList
    {
        public ConnectionPlayList()
        {
            List = new ConnectionPlayListItem[0];
        }

        public ConnectionPlayList(string name, ConnectionPlayListItem[] list)
        {
            Name = name;
            List = list;
        }

        /// <summary>
        /// A list of the given entries, each opened in the default mode.
        /// </summary>
        public ConnectionPlayList(string name, Connection[] connections)
            : this(name, connections.Select(connection => new ConnectionPlayListItem(connection.DataSourceID, connection.ID, OpenConnectionMode.Default, connection.GroupMain, 0)).ToArray())
        {
        }

        public string Description { get; set; }

        public byte[] Image { get; set; }

        public string ImageMD5 { get; set; }

        public ConnectionPlayListItem[] List { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Milliseconds to wait after opening each entry.
        /// </summary>
        public int WaitTime { get; set; }
    }
}
