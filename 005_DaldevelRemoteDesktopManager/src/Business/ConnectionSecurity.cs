using System;
using System.Collections.Generic;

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

        public int RoleOverride { get; set; }

        public int SelectedDayOfWeek { get; set; }

        public TemporaryAccessAuthorizer TemporaryAccessAuthorizer { get; set; }

        public string[] TemporaryAccessAuthorizerIDs { get; set; }

        public TemporaryAccessMode TemporaryAccessMode { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; }

        public SecurityRoleOverride ViewOverride { get; set; }

        public string[] ViewRoles { get; set; }
    }
}
