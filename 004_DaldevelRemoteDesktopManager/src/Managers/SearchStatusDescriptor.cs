using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchStatusDescriptor : SearchTextDescriptor
    {
        public SearchStatusDescriptor()
        {
            this.SearchItemType = SearchItemType.Status;
        }

        /// <summary>
        /// The entry's status.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.Status;
        }
    }
}
