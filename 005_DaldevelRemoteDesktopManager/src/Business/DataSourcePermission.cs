using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A permission granted on a data source to a user or role.
    /// </summary>
    public class DataSourcePermission
    {
        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleDataSourceRight Right { get; set; }

        public string[] Roles { get; set; }

        public string[] RolesOnly { get; set; }

        public string[] UsersOnly { get; set; }
    }
}
