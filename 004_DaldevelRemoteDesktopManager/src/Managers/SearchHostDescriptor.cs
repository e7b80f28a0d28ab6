using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchHostDescriptor : SearchTextDescriptor
    {
        public SearchHostDescriptor()
        {
            this.SearchItemType = SearchItemType.Host;
        }

        /// <summary>
        /// The entry's host.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.Host;
        }
    }
}
