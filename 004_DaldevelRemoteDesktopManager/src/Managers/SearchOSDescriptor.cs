using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchOSDescriptor : SearchTextDescriptor
    {
        public SearchOSDescriptor()
        {
            this.SearchItemType = SearchItemType.OS;
        }

        /// <summary>
        /// The operating system recorded for the entry.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.MetaInformation.OS;
        }
    }
}
