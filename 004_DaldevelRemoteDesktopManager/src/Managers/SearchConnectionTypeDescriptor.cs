using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchConnectionTypeDescriptor : SearchTextDescriptor
    {
        public SearchConnectionTypeDescriptor()
        {
            this.SearchItemType = SearchItemType.ConnectionType;
        }

        /// <summary>
        /// The entry's type, by its name.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.ConnectionType.ToString();
        }
    }
}
