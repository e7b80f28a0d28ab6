using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchCreationDateDescriptor : SearchDateDescriptor
    {
        public SearchCreationDateDescriptor()
        {
            this.SearchItemType = SearchItemType.CreationDate;
        }

        protected override DateTime? GetDate(Connection connection)
        {
            return connection.CreationDateTime;
        }
    }
}
