using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchLastUpdateDateDescriptor : SearchDateDescriptor
    {
        public SearchLastUpdateDateDescriptor()
        {
            this.SearchItemType = SearchItemType.ModificationDate;
        }

        protected override DateTime? GetDate(Connection connection)
        {
            return connection.UpdateDateTime;
        }
    }
}
