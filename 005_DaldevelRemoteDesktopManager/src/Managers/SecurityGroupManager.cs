/*
 * Works out whether the current user may add, edit or delete entries under security groups and
 * folders, by checking group IDs against the deny lists in SecurityManager.CustomSecurity. The
 * three *InGroup methods expand a group path into multi-groups through GroupConnectionTypeManager
 * and split each one into group connections. Each group connection is passed to the matching
 * *BySecurityGroupDetails check, which collects denied IDs from the connection's own security
 * group and from the groups inherited along each of its group paths. Outcomes are returned as
 * CanSaveResult objects built by two private factories. The class also fills GroupInfoEntity from
 * data rows and clears a connection's security group when that ID is not among the known groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SecurityGroupManager
    {
        /// <summary>
        /// Only entries whose ID appears in userGroupInfos are changed; the others keep their
        /// existing flags. For a listed entry, View is set, and Add, Edit and Delete are each true
        /// only when the matching deny list does not deny the ID and the caller's flag also allows
        /// it. For example, canEdit false makes Edit false whatever DenyEdit holds.
        /// </summary>
        public static void FillGroupInfoAttributes(GroupInfoEntity[] groupInfos, bool isAdministrator, CustomSecurity customSecurityInfo, List<Guid> userGroupInfos, bool canAdd, bool canEdit, bool canDelete)
        {
            foreach (var groupInfo in groupInfos)
                if (userGroupInfos.IndexOf(groupInfo.ID) > -1)
                {
                    groupInfo.View = true;
                    groupInfo.Add = !SecurityManager.IsDenied(groupInfo.ID, isAdministrator, customSecurityInfo.DenyAdd) && canAdd;
                    groupInfo.Edit = !SecurityManager.IsDenied(groupInfo.ID, isAdministrator, customSecurityInfo.DenyEdit) && canEdit;
                    groupInfo.Delete = !SecurityManager.IsDenied(groupInfo.ID, isAdministrator, customSecurityInfo.DenyDelete) && canDelete;
                }
        }

        /// <summary>
        /// A null row returns at once and leaves the entity unchanged. new Guid throws a
        /// FormatException when the ID text is not a valid GUID.
        /// </summary>
        internal static void FromDataRow(this GroupInfoEntity entity, DataRow row)
        {
            if (row == null) return;

            var id = DataRowHelper.GetStringField(row, @"ID");
            entity.ID = new Guid(id);

            // The date is assigned only when the column has a value, so a missing date keeps the
            // entity's current CreationDate.
            var creation = DataRowHelper.GetNullableDateTimeField(row, @"CreationDate");
            if (creation != null) entity.CreationDate = (DateTime)creation;

            entity.CreatedByLoggedUserName = DataRowHelper.GetNullableStringField(row, @"CreatedByLoggedUserName");
            entity.CreatedByUserName = DataRowHelper.GetNullableStringField(row, @"CreatedByUserName");
            entity.Description = DataRowHelper.GetStringField(row, @"Description");

            var modification = DataRowHelper.GetNullableDateTimeField(row, @"ModifiedDate");
            if (modification != null) entity.ModifiedDate = ((DateTime)modification);

            entity.ModifiedLoggedUserName = DataRowHelper.GetNullableStringField(row, @"ModifiedLoggedUserName");
            entity.ModifiedUserName = DataRowHelper.GetNullableStringField(row, @"ModifiedUserName");
            entity.Name = DataRowHelper.GetStringField(row, @"Name");
        }

        /// <summary>
        /// Delegates to CanExecuteBySecurityGroup with DenyAdd, so an empty GUID is always allowed.
        /// </summary>
        public static bool CanAdd(Guid securityGroupId)
        {
            return CanExecuteBySecurityGroup(securityGroupId, SecurityManager.CustomSecurity.DenyAdd);
        }

        /// <summary>
        /// A null connection counts as allowed. For each group path, denied IDs are collected
        /// without duplicates from the connection's own security group and from the groups
        /// inherited along that path.
        /// </summary>
        public static CanSaveResult CanAddBySecurityGroupDetails(Connection connection)
        {
            if (connection == null)
            {
                return CreateCanSaveOk(SaveMode.Add);
            }

            var hasError = false;
            var missingSecurityGroups = new List<string>();
            foreach (var group in connection.Groups)
            {
                var denyList = SecurityManager.CustomSecurity.DenyAdd;

                // This rule applies only to users who are neither administrators nor allowed to
                // add in the root. For them, a path that is empty or whose first folder is not
                // cached is treated as a root add.
                if (!RootConnectionManager.CanAddInRoot && !SecurityManager.IsAdministrator)
                {
                    if (string.IsNullOrEmpty(group) || !DoesFirstFolderExist(group))
                    {
                        // The empty GUID stands for the root parent group. It is added to a new
                        // list built from DenyAdd, so the shared CustomSecurity array is not
                        // altered. The extra entry lasts only for this path, because denyList is
                        // reset at the top of each iteration.
                        denyList = denyList.ToList().With(x => x.Add(Guid.Empty.ToString())).ToArray();
                        hasError = true;
                    }
                }

                if (connection.SecurityGroup != Guid.Empty)
                {
                    var id = connection.SecurityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, denyList) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }

                var securityGroups = SecurityManager.GetInheritedSecurityGroups(connection, group);

                // This returns EmptyFolder before the inherited groups of this path are checked.
                // Any IDs already collected from earlier paths are discarded.
                if (hasError)
                {
                    return CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.EmptyFolder);
                }

                foreach (var securityGroup in securityGroups)
                {
                    var id = securityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, denyList) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }
            }

            // If two group paths both inherit a denied group G, G is listed only once, thanks to
            // the Exists checks. The result is then InheritedSecurityGroup carrying [G].
            if (missingSecurityGroups.Count == 0)
            {
                return CreateCanSaveOk(SaveMode.Add);
            }

            return CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.InheritedSecurityGroup, missingSecurityGroups.ToArray());
        }

        /// <summary>
        /// Walks every multi-group of the path, starting from an ok result. Administrators bypass
        /// both the AllowAddEntryInGroup check and the root check. Inside each multi-group, the
        /// first null group connection ends checking for that multi-group.
        /// </summary>
        public static CanSaveResult CanAddInGroup(string group)
        {
            CanSaveResult error = CreateCanSaveOk(SaveMode.Add);
            foreach (var multiGroup in GroupConnectionTypeManager.GetMultiGroups(group))
            {
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(multiGroup, true);

                if (connection != null && !connection.GroupDetails.AllowAddEntryInGroup && !SecurityManager.IsAdministrator)
                {
                    return CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.AddInGroup);
                }

                if (string.IsNullOrEmpty(multiGroup) && !SecurityManager.IsAdministrator && !RootConnectionManager.CanAddInRoot)
                {
                    return CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.EmptyFolder);
                }

                foreach (var currentGroupConnection in GroupConnectionTypeManager.SplitInGroupConnections(multiGroup, false, false))
                {
                    if (currentGroupConnection == null) break;

                    var securityResult = CanAddBySecurityGroupDetails(currentGroupConnection);
                    if (securityResult.Error == CanSaveResult.ValidationError.EmptyFolder)
                    {
                        return securityResult;
                    }

                    // A failure that lists missing IDs is merged into the accumulated result and
                    // checking continues, so the caller receives the IDs gathered across all
                    // multi-groups. A failure without IDs is returned at once.
                    if (securityResult.Result == false)
                    {
                        securityResult.DeniedGroupName = multiGroup;

                        if (!securityResult.MissingSecurityGroups.IsNullOrEmpty())
                        {
                            error.AddMissingSecurityGroupIDs(securityResult.MissingSecurityGroups);
                            continue;
                        }
                       
                        return securityResult;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Delegates to CanExecuteBySecurityGroup with DenyDelete, so an empty GUID is always
        /// allowed.
        /// </summary>
        public static bool CanDelete(Guid securityGroupId)
        {
            return CanExecuteBySecurityGroup(securityGroupId, SecurityManager.CustomSecurity.DenyDelete);
        }

        /// <summary>
        /// Collects denied IDs in the same way as the add check, but against DenyDelete and without
        /// the root or first-folder rule.
        /// </summary>
        public static CanSaveResult CanDeleteBySecurityGroupDetails(Connection connection)
        {
            if (connection == null)
            {
                return CreateCanSaveOk(SaveMode.Delete);
            }

            var missingSecurityGroups = new List<string>();
            foreach (var group in connection.Groups)
            {
                if (connection.SecurityGroup != Guid.Empty)
                {
                    var id = connection.SecurityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyDelete) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }

                var securityGroups = SecurityManager.GetInheritedSecurityGroups(connection, group);
                foreach (var securityGroup in securityGroups)
                {
                    var id = securityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyDelete) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }
            }

            if (missingSecurityGroups.Count == 0)
            {
                return CreateCanSaveOk(SaveMode.Delete);
            }

            return CreateCanSave(SaveMode.Delete, CanSaveResult.ValidationError.InheritedSecurityGroup, missingSecurityGroups.ToArray());
        }

        /// <summary>
        /// Unlike the add and edit variants, the first failing group connection is returned
        /// directly with its DeniedGroupName set. Missing IDs from later group connections are not
        /// merged.
        /// </summary>
        public static CanSaveResult CanDeleteInGroup(string group)
        {
            CanSaveResult error = CreateCanSaveOk(SaveMode.Delete);
            foreach (var multiGroup in GroupConnectionTypeManager.GetMultiGroups(group))
            {
                foreach (var currentGroupConnection in GroupConnectionTypeManager.SplitInGroupConnections(multiGroup, false, false))
                {
                    if (currentGroupConnection == null) break;

                    var securityResult = CanDeleteBySecurityGroupDetails(currentGroupConnection);
                    if (securityResult.Result == false)
                    {
                        securityResult.DeniedGroupName = multiGroup;
                        return securityResult;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Delegates to CanExecuteBySecurityGroup with DenyEdit, so an empty GUID is always
        /// allowed.
        /// </summary>
        public static bool CanEdit(Guid securityGroupId)
        {
            return CanExecuteBySecurityGroup(securityGroupId, SecurityManager.CustomSecurity.DenyEdit);
        }

        /// <summary>
        /// Same collection as the delete check, but against DenyEdit.
        /// </summary>
        public static CanSaveResult CanEditBySecurityGroupDetails(Connection connection)
        {
            if (connection == null)
            {
                return CreateCanSaveOk(SaveMode.Edit);
            }
            
            var missingSecurityGroups = new List<string>();
            foreach (var group in connection.Groups)
            {
                if (connection.SecurityGroup != Guid.Empty)
                {
                    var id = connection.SecurityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyEdit) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }

                var securityGroups = SecurityManager.GetInheritedSecurityGroups(connection, group);
                foreach (var securityGroup in securityGroups)
                {
                    var id = securityGroup.ToString();
                    if (SecurityManager.IsDenied(id, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyEdit) && missingSecurityGroups.Exists(s => s == id) == false)
                    {
                        missingSecurityGroups.Add(id);
                    }
                }
            }

            if (missingSecurityGroups.Count == 0)
            {
                return CreateCanSaveOk(SaveMode.Edit);
            }

            return CreateCanSave(SaveMode.Edit, CanSaveResult.ValidationError.InheritedSecurityGroup, missingSecurityGroups.ToArray());
        }

        /// <summary>
        /// Follows the same loop as CanAddInGroup but has no AllowAddEntryInGroup or root checks.
        /// Failures that list missing IDs are merged into the accumulated result, and other
        /// failures return at once.
        /// </summary>
        public static CanSaveResult CanEditInGroup(string group)
        {
            CanSaveResult error = CreateCanSaveOk(SaveMode.Edit);
            foreach (var multiGroup in GroupConnectionTypeManager.GetMultiGroups(group))
            {
                foreach (var currentGroupConnection in GroupConnectionTypeManager.SplitInGroupConnections(multiGroup, false, false))
                {
                    if (currentGroupConnection == null) break;

                    var securityResult = CanEditBySecurityGroupDetails(currentGroupConnection);
                    if (securityResult.Error == CanSaveResult.ValidationError.EmptyFolder)
                    {
                        return securityResult;
                    }

                    if (securityResult.Result == false)
                    {
                        securityResult.DeniedGroupName = multiGroup;

                        if (!securityResult.MissingSecurityGroups.IsNullOrEmpty())
                        {
                            error.AddMissingSecurityGroupIDs(securityResult.MissingSecurityGroups);
                            continue;
                        }

                        return securityResult;
                    }
                }
            }
            return error;
        }

        public static GroupInfoEntity[] GetAllSecurityGroups()
        {
            return GroupInfoManager.GetAllGroupInfos();
        }

        /// <summary>
        /// Resets SecurityGroup to Guid.Empty only when it names a group absent from
        /// securityGroups. A null connection, an already empty ID, or a null or empty group list
        /// leaves the value untouched, so an empty list cannot wipe existing assignments.
        /// </summary>
        public static void ValidateSecurityGroup(Connection connection, GroupInfoEntity[] securityGroups)
        {
            if (connection == null) return;
            if (connection.SecurityGroup == Guid.Empty) return;
            if (securityGroups.IsNullOrEmpty()) return;

            if ((securityGroups.Any(g => g.ID == connection.SecurityGroup))) return;

            connection.SecurityGroup = Guid.Empty;
        }

        /// <summary>
        /// Loads the group list once and reuses it for every connection instead of fetching it per
        /// connection.
        /// </summary>
        public static void ValidateSecurityGroup(IEnumerable<Connection> connections)
        {
            if (connections == null) return;
            GroupInfoEntity[] securityGroups = GetAllSecurityGroups();
            connections.ForEach(c => ValidateSecurityGroup(c, securityGroups));
        }

        /// <summary>
        /// An empty GUID means no security group and is always allowed. Otherwise the result is the
        /// inverse of IsDenied against the given list.
        /// </summary>
        private static bool CanExecuteBySecurityGroup(Guid securityGroupId, IEnumerable<string> denyList)
        {
            if (securityGroupId != Guid.Empty)
            {
                if (SecurityManager.IsDenied(securityGroupId.ToString(), SecurityManager.IsAdministrator, denyList))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// missingGroups defaults to null for errors that carry no IDs, such as EmptyFolder or
        /// AddInGroup.
        /// </summary>
        private static CanSaveResult CreateCanSave(SaveMode saveMode, CanSaveResult.ValidationError error, string[] missingGroups = null)
        {
            return new CanSaveResult(saveMode, error, missingGroups);
        }

        private static CanSaveResult CreateCanSaveOk(SaveMode saveMode)
        {
            return new CanSaveResult(saveMode);
        }

        /// <summary>
        /// The empty GUID is used as a parent group to allow/deny an entry to be created in the root.
        /// To avoid any breaking change, checks if the first folder exists to determine if the current user has the rights or not.
        /// </summary>
        private static bool DoesFirstFolderExist(string group)
        {
            // An empty path counts as existing. For "Servers\Prod", only the key "Servers" is
            // looked up in GroupsCached.
            if (string.IsNullOrEmpty(group))
                return true;

            var firstFolder = group.Split('\\').FirstOrDefault() ?? string.Empty;
            return EngineCurrencyManager.CurrentUIEngine.GroupsCached.ContainsKey(firstFolder);
        }
    }
}
