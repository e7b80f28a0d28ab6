using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchKeywordDescriptor : SearchTextDescriptor
    {
        public SearchKeywordDescriptor()
        {
            this.SearchItemType = SearchItemType.Keyword;
        }

        /// <summary>
        /// The entry's keywords (tags).
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.MetaInformation.Keywords;
        }
    }
}
