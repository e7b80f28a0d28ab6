namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Business.Entities;

    /// <summary>
    /// Running merge of the security groups a user gets from the roles he belongs to
    /// (SecurityManager.InjectRoles). It starts from the user's own groups and deny lists; each
    /// group a role brings is added, and a deny flag on a group stays only while every source
    /// that gives the group denies it (roles add rights, they never take any away).
    /// Group references are compared ignoring case.
    /// </summary>
    public class RoleSecurityGroupDetails
    {
        private readonly List<string> groups = new List<string>();
        private readonly HashSet<string> denyAdd = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> denyEdit = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> denyDelete = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public RoleSecurityGroupDetails(UserEntity user)
        {
            if (user?.Groups != null)
            {
                foreach (var group in user.Groups.Where(g => !string.IsNullOrEmpty(g)))
                {
                    this.AddGroup(group);
                }
            }

            var customSecurity = user?.UserSecurity?.GetCustomSecurityObject();
            if (customSecurity != null)
            {
                AddAll(this.denyAdd, customSecurity.DenyAdd);
                AddAll(this.denyEdit, customSecurity.DenyEdit);
                AddAll(this.denyDelete, customSecurity.DenyDelete);
            }
        }

        public string[] Groups => this.groups.ToArray();

        public string[] DenyAdd => this.denyAdd.ToArray();

        public string[] DenyEdit => this.denyEdit.ToArray();

        public string[] DenyDelete => this.denyDelete.ToArray();

        /// <summary>
        /// Merges one group of a role, with that role's deny lists.
        /// </summary>
        public void Merge(string group, string[] roleDenyAdd, string[] roleDenyEdit, string[] roleDenyDelete)
        {
            if (string.IsNullOrEmpty(group))
            {
                return;
            }

            bool isNew = this.AddGroup(group);

            MergeDeny(this.denyAdd, group, isNew, roleDenyAdd);
            MergeDeny(this.denyEdit, group, isNew, roleDenyEdit);
            MergeDeny(this.denyDelete, group, isNew, roleDenyDelete);
        }

        private bool AddGroup(string group)
        {
            if (this.groups.Any(g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            this.groups.Add(group);
            return true;
        }

        private static void MergeDeny(HashSet<string> deny, string group, bool isNewGroup, string[] roleDeny)
        {
            bool roleDenies = roleDeny != null && roleDeny.Any(d => string.Equals(d, group, StringComparison.OrdinalIgnoreCase));

            if (!roleDenies)
            {
                // The role grants the right on this group.
                deny.Remove(group);
            }
            else if (isNewGroup)
            {
                // The group comes only from this role (so far), with the right denied.
                deny.Add(group);
            }
        }

        private static void AddAll(HashSet<string> set, IEnumerable<string> values)
        {
            if (values == null)
            {
                return;
            }

            foreach (var value in values.Where(v => !string.IsNullOrEmpty(v)))
            {
                set.Add(value);
            }
        }
    }
}
