using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection template entries, kept on the entry.
    /// </summary>
    public class ConnectionTemplate
    {
        /// <summary>
        /// Who may use the template, right by right.
        /// </summary>
        public ConnectionPermission[] Permissions { get; set; }

        public string Description { get; set; } = string.Empty;

        public string Folder { get; set; }

        public TemplatePortSource PortSource { get; set; }

        public bool UseCredentialsFromTemplate { get; set; }

        public bool UseInHostEntry { get; set; }

        public bool UseInSessionTool { get; set; }

        public bool UseInAdd { get; set; }

        public PermissionSecurityRoleInfo GetPermissions(SecurityRoleRight right)
        {
            var permission = Permissions?.FirstOrDefault(p => p.Right == right);
            return new PermissionSecurityRoleInfo(right)
            {
                Override = permission?.Override ?? default(SecurityRoleOverride),
                Roles = permission?.Roles ?? new string[0]
            };
        }
    }
}
