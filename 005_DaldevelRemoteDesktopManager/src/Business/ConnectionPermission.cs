using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A permission that an entry grants: the right and the roles that hold it.
    /// </summary>
    public class ConnectionPermission
    {
        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleRight Right { get; set; }

        public string[] Roles { get; set; }
    }
}
