using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One entry of a play list: where it is (data source, ID, folder), how it opens and the tab
    /// it had.
    /// </summary>
    [Serializable]
    public class ConnectionPlayListItem
    {
        public ConnectionPlayListItem()
        {
        }

        public ConnectionPlayListItem(Guid dataSourceID, Guid connectionID, OpenConnectionMode openConnectionMode, string groupMain, int tabPageIndex)
        {
            DataSourceID = dataSourceID;
            ConnectionID = connectionID;
            OpenConnectionMode = openConnectionMode;
            GroupMain = groupMain;
            TabPageIndex = tabPageIndex;
        }

        public Guid ConnectionID { get; set; }

        public Guid DataSourceID { get; set; }

        public string GroupMain { get; set; }

        public OpenConnectionMode OpenConnectionMode { get; set; }

        public int TabPageIndex { get; set; }
    }
}
