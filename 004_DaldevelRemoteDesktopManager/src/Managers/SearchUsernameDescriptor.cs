using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchUsernameDescriptor : SearchTextDescriptor
    {
        public SearchUsernameDescriptor()
        {
            this.SearchItemType = SearchItemType.Username;
        }

        /// <summary>
        /// The user name of the entry's host.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.HostUserName;
        }
    }
}
