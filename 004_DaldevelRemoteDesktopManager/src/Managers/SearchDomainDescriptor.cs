using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchDomainDescriptor : SearchTextDescriptor
    {
        public SearchDomainDescriptor()
        {
            this.SearchItemType = SearchItemType.Domain;
        }

        /// <summary>
        /// The domain of the entry's host.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.HostDomain;
        }
    }
}
