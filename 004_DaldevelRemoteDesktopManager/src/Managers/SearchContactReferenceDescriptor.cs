using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchContactReferenceDescriptor : SearchTextDescriptor
    {
        public SearchContactReferenceDescriptor()
        {
            this.SearchItemType = SearchItemType.ContactReference;
        }

        /// <summary>
        /// The contact the entry refers to.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.ContactReference;
        }
    }
}
