using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchGroupDescriptor : SearchTextDescriptor
    {
        public SearchGroupDescriptor()
        {
            this.SearchItemType = SearchItemType.GroupName;
        }

        /// <summary>
        /// The entry's folder.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.Group;
        }
    }
}
