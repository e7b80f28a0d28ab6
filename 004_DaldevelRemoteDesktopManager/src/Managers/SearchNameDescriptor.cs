using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchNameDescriptor : SearchTextDescriptor
    {
        public SearchNameDescriptor()
        {
            this.SearchItemType = SearchItemType.Name;
        }

        /// <summary>
        /// The entry's name.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.Name;
        }
    }
}
