using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection security entries, kept on the entry.
    /// </summary>
    public class ConnectionSecurity
    {
        public AllowOffline AllowOffline { get; set; }

        public CheckOutCommentMode CheckOutCommentMode { get; set; }

        public CheckOutMode CheckOutMode { get; set; }

        public CredentialInheritedMode ComplexityInheritedMode { get; set; }

        public int PasswordComplexityCustomMinimumLength { get; set; }

        public int PasswordComplexityCustomMinimumLowerCase { get; set; }

        public int PasswordComplexityCustomMinimumNumeric { get; set; }

        public int PasswordComplexityCustomMinimumSymbol { get; set; }

        public int PasswordComplexityCustomMinimumUpperCase { get; set; }

        public string PasswordComplexityId { get; set; }

        public CredentialInheritedMode PasswordComplexityUsageInheritedMode { get; set; }

        public PasswordComplexityUsage PasswordComplexityUsageOverride { get; set; }

        public PasswordPwnedUsage PasswordPwnedUsage { get; set; }

        public ConnectionPermission[] Permissions { get; set; }

        public SecurityRoleOverride RoleOverride { get; set; }

        public int SelectedDayOfWeek { get; set; }

        public TemporaryAccessAuthorizer TemporaryAccessAuthorizer { get; set; }

        public string[] TemporaryAccessAuthorizerIDs { get; set; } = new string[0];

        public TemporaryAccessMode TemporaryAccessMode { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; }

        public SecurityRoleOverride ViewOverride { get; set; }

        public string[] ViewRoles { get; set; }

        public PermissionSecurityRoleInfo GetPermissions(SecurityRoleRight right)
        {
            var permission = Permissions?.FirstOrDefault(p => p.Right == right);
            return new PermissionSecurityRoleInfo(right)
            {
                Override = permission?.Override ?? default(SecurityRoleOverride),
                Roles = permission?.Roles ?? new string[0]
            };
        }

        /// <summary>
        /// Keeps the permission of one right, in place of the one kept for it before.
        /// </summary>
        public void SetPermissions(PermissionSecurityRoleInfo info)
        {
            var permissions = (Permissions ?? new ConnectionPermission[0]).Where(p => p.Right != info.Right).ToList();
            permissions.Add(new ConnectionPermission { Right = info.Right, Override = info.Override, Roles = info.Roles });
            Permissions = permissions.ToArray();
        }

        /// <summary>
        /// All the permissions of the entry as one text, to tell whether they changed.
        /// </summary>
        public string GetPermissionStamp()
        {
            var stamp = new StringBuilder();
            stamp.Append(ViewOverride).Append(':').Append(string.Join(",", ViewRoles ?? new string[0])).Append(';').Append(RoleOverride);
            foreach (var permission in (Permissions ?? new ConnectionPermission[0]).OrderBy(p => p.Right))
            {
                stamp.Append(';').Append(permission.Right).Append(':').Append(permission.Override).Append(':').Append(string.Join(",", permission.Roles ?? new string[0]));
            }

            return stamp.ToString();
        }

        public TimeBasedUsageSettings ToTimeBasedUsageSettings()
        {
            return new TimeBasedUsageSettings
            {
                SelectedDayOfWeek = SelectedDayOfWeek,
                TimeBasedUsageDays = TimeBasedUsageDays,
                TimeBasedUsageEndTime = TimeBasedUsageEndTime,
                TimeBasedUsageHours = TimeBasedUsageHours,
                TimeBasedUsageStartTime = TimeBasedUsageStartTime
            };
        }
    }
}
