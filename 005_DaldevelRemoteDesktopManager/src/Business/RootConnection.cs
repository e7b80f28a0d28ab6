using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Interfaces;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of root entries, kept on the entry.
    /// </summary>
    public class RootConnection : IPermissionsProvider
    {
        public bool AllowClearPasswordHistory { get; set; }

        public bool AllowDataEntryMultiSelect { get; set; }

        public bool AllowInformationNote { get; set; }

        public bool AllowRTF { get; set; }

        public int DataVersion { get; set; }

        public string Domain { get; set; }

        public HandbookStyleSheet[] HandbookStyleSheets { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string TreeViewCustomField1ColumnLabel { get; set; }

        public string TreeViewCustomField2ColumnLabel { get; set; }

        public string TreeViewCustomField3ColumnLabel { get; set; }

        public string UserName { get; set; }

        public DataSourcePermission[] Permissions { get; set; }

        public PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right)
        {
            var permission = Permissions?.FirstOrDefault(p => p.Right == right);
            return new PermissionDataSourceSecurityRoleInfo(right)
            {
                Override = permission?.Override ?? default(SecurityRoleOverride),
                Roles = permission?.Roles ?? new string[0]
            };
        }

        /// <summary>
        /// Keeps the permission of one right, in place of the one kept for it before.
        /// </summary>
        public void SetPermissions(PermissionDataSourceSecurityRoleInfo info)
        {
            var permissions = (Permissions ?? new DataSourcePermission[0]).Where(p => p.Right != info.Right).ToList();
            permissions.Add(info.ToPermission());
            Permissions = permissions.ToArray();
        }
    }
}
