using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchSecurityGroupDescriptor : SearchTextDescriptor
    {
        public SearchSecurityGroupDescriptor()
        {
            this.SearchItemType = SearchItemType.SecurityGroup;
        }

        /// <summary>
        /// The ID of the entry's security group.
        /// </summary>
        protected override String GetText(Connection connection)
        {
            return connection.SecurityGroup.ToString();
        }
    }
}
