using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchDescriptionDescriptor : SearchTextDescriptor
    {
        public SearchDescriptionDescriptor()
        {
            this.SearchItemType = SearchItemType.Description;
        }

        /// <summary>
        /// The entry's description.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.Description;
        }
    }
}
