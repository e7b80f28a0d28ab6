/*
 * Builds an HTML fragment, wrapped in one div, that describes the current data source and the
 * signed-in user's rights. GetHtml first resolves the user, combines four offline-mode settings
 * and joins the department filters. It then calls the section methods in a fixed order: details,
 * general, sessions, data entries, credentials, groups, roles and system information. Every
 * section appends to the same StringBuilder through DataSourceInformationManager, opening and
 * closing its own table with BeginTable and EndTable. Virtual properties and section methods let a
 * derived source change labels and values or hide sections.
 */
using System.Linq;
using System.Text;
using System;
using System.Globalization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business.DataSources;
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Parent, used throughout, supplies the database version, security object, offline mode and
    /// engine settings that the sections read.
    /// </summary>
    public class InformationSubDataSource : SubDataSource
    {
        private static void AddRemoteDesktopVersionRow(StringBuilder sb)
        {
        }

        /// <summary>
        /// Text shown beside DatabaseLabel in the details table. It is empty by default, and
        /// overrides supply a real value.
        /// </summary>
        protected virtual string Database
        {
            get
            {
                return string.Empty;
            }
        }
        protected virtual string DatabaseLabel
        {
            get { return UIResources.lblDatabase; }
        }
        /// <summary>
        /// Text shown beside ServerLabel in the details table. It is empty by default.
        /// </summary>
        protected virtual string Server
        {
            get
            {
                return string.Empty;
            }
        }
        protected virtual string ServerLabel
        {
            get { return UIResources.lblServer; }
        }
        /// <summary>
        /// When false, AddGeneralTab returns before appending anything.
        /// </summary>
        protected virtual bool ShowGeneral
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// When false, AddSessionsTab returns before appending anything.
        /// </summary>
        protected virtual bool ShowSessions
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// When false, AddRolesTab appends an extra table under the Active Directory groups heading
        /// listing the normalised role names. The default of true skips that table.
        /// </summary>
        protected virtual bool SupportCustomRoles
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Formatted with the invariant culture so the digits do not depend on the user's locale.
        /// AddDetails prefixes the result, so a value printing as "12" appears as "v1.12".
        /// </summary>
        protected virtual string Version
        {
            get
            {
                return Parent.DatabaseVersion.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Rebuilds the whole markup from current manager state on every call. Nothing is cached
        /// between calls.
        /// </summary>
        public virtual string GetHtml()
        {
            // No user lookup is made while offline. When the lookup yields null, a new entity from
            // UserEntity.Create is used instead, so the section methods always receive a non-null
            // user.
            var user = OfflineManager.IsOffline ? null : Parent.Security.GetUser();
            if (user == null)
            {
                user = UserEntity.Create();
            }

            // Bitwise AND of policy, data source, engine settings and user settings. A flag
            // therefore survives only if all four values carry it; a flag set in three of them but
            // clear in the fourth is cleared in the result.
            OfflineMode offlineMode = PolicyManager.Policy.OfflineMode & Parent.OfflineMode & Parent.Engine.DataSourceSettings.OfflineMode & SecurityManager.CustomSecurity.OfflineMode;
            string offlineFilePath = OfflineManager.OfflineFileName(Parent);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("    <div class=\"MyDataSourceInformation\">");

            // Stays null when there are no department filters, which makes AddDetails skip the
            // root filter row.
            string department = null;
            if (ConnectionManager.DataSource.Filters.HasDepartments)
            {
                var values = ConnectionManager.DataSource.Filters.Departments.ToList();
                // Command-line departments get a trailing asterisk so they can be told apart from
                // configured ones. All values are then sorted and joined with semicolons. For
                // example, configured {"Sales","IT"} plus command-line {"Ops"} gives
                // "IT;Ops*;Sales". Aggregate has no seed, so at least one value must be present
                // whenever HasDepartments is true.
                values.AddRange(ConnectionManager.DataSource.Filters.DepartmentCommandLine.Select(s => s + "*"));
                department = values.OrderBy(s => s).Aggregate((current, next) => current + ";" + next);
            }

            // The order of these calls is the order in which the sections appear in the output.
            AddDetails(sb, offlineMode, offlineFilePath, department);
            AddGeneralTab(user, sb);
            AddSessionsTab(sb);
            AddDataEntriesTab(sb);
            AddCredentialsTab(sb);
            AddGroupsTab(sb, user);
            AddRolesTab(sb, user);
            AddSystemInformationTab(sb, user);

            sb.AppendLine("    </div>");

            return sb.ToString();
        }

        protected virtual void AddCredentialsTab(StringBuilder sb)
        {
        }

        protected virtual void AddDataEntriesTab(StringBuilder sb)
        {
        }

        /// <summary>
        /// Writes the page header, then one table of connection facts, administrator flags and
        /// identifiers. It ends with an indented breakdown of every setting that feeds the combined
        /// offline mode.
        /// </summary>
        protected virtual void AddDetails(StringBuilder sb, OfflineMode offlineMode, string offlineFilePath, string department)
        {
            var dataSource = ConnectionManager.DataSource;
            var security = dataSource.Security;

            DataSourceInformationManager.AddHeader(sb, UIResources.mnuMyDataSourceInfo, "HeaderTitle");

            DataSourceInformationManager.BeginTable(sb, null, "Container", "title");

            DataSourceInformationManager.AddRow(sb, ServerLabel, Server);
            DataSourceInformationManager.AddRow(sb, UIResources.gbDataSourceType, LocalizationManager.GetEnumText(dataSource.DataSourceType));
            // The third argument adds the version column beside the database value.
            DataSourceInformationManager.AddRow(sb, DatabaseLabel, Database, "v1." + this.Version);
            // A secured connection shows "{protocol} - {secured label}"; otherwise only the
            // protocol is shown.
            DataSourceInformationManager.AddRow(sb, UIResources.lblConnectionProtocol, security.IsConnectionSecured ? string.Format("{0} - {1}", security.ConnectionProtocol, UIResources.lblSecured) : security.ConnectionProtocol);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsDBOwner, security.IsSystemAdministrator);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsSysDBA, security.IsDatabaseAdministrator);
            // Identifiers are upper-cased with the invariant culture so their display does not
            // vary with locale.
            DataSourceInformationManager.AddRow(sb, UIResources.lblDataSourceID, dataSource.ID.ToString().ToUpperInvariant());
            DataSourceInformationManager.AddRow(sb, UIResources.lblDatabaseID, dataSource.DBID.ToUpperInvariant());

            // Shows the combined mode computed in GetHtml, with the local offline file size as a
            // third column. The indented rows that follow list each input of that AND.
            DataSourceInformationManager.AddRow(sb, UIResources.lblOfflineMode, LocalizationManager.GetEnumText(offlineMode), FormatManager.FormatFileSize(OfflineManager.OfflineFileSize(Parent)));
            // Non-breaking spaces indent both cells of the sub-rows under the offline mode row.
            string prefix = @"&nbsp;&nbsp;&nbsp;&nbsp;";
            DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblGroupPolicySettings, prefix + LocalizationManager.GetEnumText(PolicyManager.Policy.OfflineMode));
            DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblDataSourceSettings, prefix + LocalizationManager.GetEnumText(Parent.Engine.DataSourceSettings.OfflineMode));
            DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblUserSettings, prefix + LocalizationManager.GetEnumText(SecurityManager.CustomSecurity.OfflineMode));
            // When the data source's own mode is None or SessionWithPasswords, the config row
            // shows the session caching type instead of the mode.
            if (Parent.OfflineMode == OfflineMode.None || Parent.OfflineMode == OfflineMode.SessionWithPasswords)
            {
                DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblDataSourceConfig, prefix + LocalizationManager.GetEnumText(Parent.SessionCachingType));
            }
            else
            {
                DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblDataSourceConfig, prefix + LocalizationManager.GetEnumText(Parent.OfflineMode));
            }
            // A null repository is treated as allowing offline use.
            string repoStatus = ConnectionManager.DataSource.Repository == null || ConnectionManager.DataSource.Repository.IsAllowedOffline
                    ? UIResources.lblAllowOffline
                    : BusinessResources.OfflineMode_Disabled;

            DataSourceInformationManager.AddRow(sb, prefix + UIResources.lblVault, prefix + repoStatus);
            // Present only when GetHtml found department filters.
            if (!string.IsNullOrEmpty(department))
            {
                DataSourceInformationManager.AddRow(sb, UIResources.lblRootFilter, department, null, UIResources.lblDepartmentValue_Hint);
            }

            // This second row reuses the vault label but shows the repository name rather than its
            // offline status.
            DataSourceInformationManager.AddRow(sb, UIResources.lblVault, RepositoryManager.RepositoryName);

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Lists the current user's identity and the global permission flags read from
        /// SecurityManager and the data source.
        /// </summary>
        protected virtual void AddGeneralTab(UserEntity user, StringBuilder sb)
        {
            if (!ShowGeneral)
            {
                return;
            }

            DataSourceInformationManager.BeginTable(sb, UIResources.gbGeneral, "Container", "title");

            DataSourceInformationManager.AddRow(sb, UIResources.lblUserName, SecurityManager.CurrentLoggedUserName);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDescription, user.UserAccount.FullName);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsAdministrator, SecurityManager.IsAdministrator);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowOfflineMode, SecurityManager.AllowOfflineMode);

            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowDragAndDrop, SecurityManager.AllowDragAndDrop);
            DataSourceInformationManager.AddRow(sb, UIResources.lblBackupConfigured, ConnectionManager.DataSource.BackupConfirmed);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCachingMode, LocalizationManager.GetEnumText(ConnectionManager.DataSource.SessionCachingType));
            // Reports only whether a backup master key value exists; the key itself is not written
            // out.
            DataSourceInformationManager.AddRow(sb, UIResources.lblHasMasterKey, !string.IsNullOrEmpty(ConnectionManager.DataSource.BackupMasterkey));
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsAutoRefresh, ConnectionManager.DataSource.IsAutoRefreshSupported);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsTwoFactorConfiguration, ConnectionManager.DataSource.HasTwoFactorConfigured);

            // The private vault row appears only when a private vault connection type is
            // configured.
            if (ConnectionManager.DataSource.PrivateVaultConnectionType != PrivateVaultConnectionType.None)
            {
                DataSourceInformationManager.AddRow(sb, UIResources.gbPrivateVault, LocalizationManager.GetEnumText(ConnectionManager.DataSource.PrivateVaultConnectionType));
            }

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Lists each security group returned for the user's security ID, together with the rights
        /// SecurityGroupManager grants on it. The table is skipped when groups are unsupported or
        /// when none come back.
        /// </summary>
        protected virtual void AddGroupsTab(StringBuilder sb, UserEntity user)
        {
            if (!Parent.Security.IsSecurityGroupSupported)
            {
                return;
            }
            var groupInfo = GroupInfoManager.GetGroupInfos(user.UserSecurity.ID, true);
            if (ArrayUtils.IsNullOrEmpty(groupInfo))
            {
                return;
            }

            DataSourceInformationManager.BeginTable(sb, UIResources.lblSecurityGroups, "Container", "title");

            DataSourceInformationManager.AddHeaderRow(sb, new[] { UIResources.gbSecurityGroup, UIResources.gbRights }, "label");

            foreach (var group in groupInfo)
            {
                // View is always listed. Add, Edit and Delete are then appended in that order, so
                // a group allowing add and delete shows the view, add and delete labels separated
                // by commas.
                var access = UIResources.gbView;
                if (SecurityGroupManager.CanAdd(group.ID))
                {
                    access = string.Concat(access, ", ", UIResources.gbAdd);
                }
                if (SecurityGroupManager.CanEdit(group.ID))
                {
                    access = string.Concat(access, ", ", UIResources.gbEdit);
                }
                if (SecurityGroupManager.CanDelete(group.ID))
                {
                    access = string.Concat(access, ", ", UIResources.gbDelete);
                }

                DataSourceInformationManager.AddRow(sb, new[] { group.Name, access }, "value", "value");
            }

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Shows the roles the user belongs to, or every role for an administrator, each with its
        /// rights. Each role row is followed by one indented row per security group showing the
        /// role's rights in that group.
        /// </summary>
        protected virtual void AddRolesTab(StringBuilder sb, UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            if (!Parent.Security.IsRoleSupported)
            {
                return;
            }

            // Administrators see every role name; other users see only the names of their custom
            // roles.
            var roleNames = user.UserSecurity.IsAdministrator ? RoleManager.GetAllRoleNames() : RoleManager.GetRoleNames(SecurityManager.CustomSecurity.CustomRoles);
            if (ArrayUtils.IsNullOrEmpty(roleNames))
            {
                return;
            }
            // Names are trimmed with DomainManager.TrimDomain and upper-cased, as IsInRole does
            // with each candidate. Matching therefore ignores case and whatever TrimDomain
            // removes.
            roleNames = roleNames.Select(item => DomainManager.TrimDomain(item).ToUpperInvariant()).ToArray();
            roleNames = ArrayUtils.SortStringArray(roleNames);
            // Fetched once for all roles and reused for each role's indented group rows.
            var groupHeader = GroupInfoManager.GetAllGroupInfos();

            var roles = Parent.Security.GetRoles();
            var line = new List<string>();

            DataSourceInformationManager.BeginTable(sb, UIResources.lblRoles, "Container", "title");
            DataSourceInformationManager.AddHeaderRow(sb, new[] { UIResources.lblRoleName, UIResources.gbRights }, "label");
            // Roles are listed alphabetically by name. Roles the user is not in are skipped by
            // IsInRole.
            foreach (var role in roles.OrderBy(r => r.UserSecurity.Name).ToArray())
            {
                var roleName = role.UserSecurity.Name;
                if (IsInRole(roleNames, roleName))
                {
                    line.Clear();
                    line.Add(roleName);
                    string rights = null;
                    // An administrator role shows a single administrator label instead of the
                    // individual rights.
                    if (role.UserSecurity.IsAdministrator)
                    {
                        rights = UIResources.gbAdministrator;
                    }
                    else
                    {
                        rights = UIResources.gbView;
                        if (role.UserSecurity.CanAdd)
                        {
                            rights = string.Concat(rights, ", ", UIResources.gbAdd);
                        }

                        if (role.UserSecurity.CanEdit)
                        {
                            rights = string.Concat(rights, ", ", UIResources.gbEdit);
                        }

                        if (role.UserSecurity.CanDelete)
                        {
                            rights = string.Concat(rights, ", ", UIResources.gbDelete);
                        }
                    }
                    line.Add(rights);
                    if (!string.IsNullOrEmpty(rights))
                    {
                        DataSourceInformationManager.AddRow(sb, line, "value", "value");
                        // IDs of the groups this role is linked to, used to decide which group
                        // rows get rights.
                        var roleGroupInfos = Parent.Security.GetUserGroupInfos(role.UserSecurity.ID);
                        // lastGroup is read after sorting, so the style change below lands on the
                        // alphabetically last group.
                        groupHeader = groupHeader.OrderBy(g => g.Name).ToArray();
                        var lastGroup = groupHeader.LastOrDefault();
                        // Every group row except the last carries the "first" style class; the
                        // last row drops it.
                        var style = "value indent first";
                        foreach (var g in groupHeader)
                        {
                            if (g == lastGroup)
                            {
                                style = "value indent";
                            }

                            line.Clear();
                            // Null entries produce no row.
                            if (g != null)
                            {
                                line.Add(g.Name);
                                var hasInfo = FindRoleGroupInfo(roleGroupInfos, g.ID);
                                // Groups the role is not linked to, or whose custom security
                                // object is null, get an empty rights cell.
                                rights = string.Empty;
                                if (hasInfo)
                                {
                                    var security = role.UserSecurity.GetCustomSecurityObject();
                                    if (security != null)
                                    {
                                        var isAdministrator = role.UserSecurity.IsAdministrator;
                                        rights = UIResources.gbView;

                                        // IsDenied receives the group ID, the role's administrator
                                        // flag and the matching deny setting. Each right that is
                                        // not denied is appended after View.
                                        if (!SecurityManager.IsDenied(g.ID, isAdministrator, security.DenyAdd))
                                        {
                                            rights = string.Concat(rights, ", ", UIResources.gbAdd);
                                        }

                                        if (!SecurityManager.IsDenied(g.ID, isAdministrator, security.DenyEdit))
                                        {
                                            rights = string.Concat(rights, ", ", UIResources.gbEdit);
                                        }

                                        if (!SecurityManager.IsDenied(g.ID, isAdministrator, security.DenyDelete))
                                        {
                                            rights = string.Concat(rights, ", ", UIResources.gbDelete);
                                        }
                                    }
                                }
                                line.Add(rights);
                                DataSourceInformationManager.AddRow(sb, line, style, "value");
                            }
                        }
                    }
                }
            }

            DataSourceInformationManager.EndTable(sb);

            // The role names listed here are the trimmed, upper-cased and sorted ones, not the
            // display names from GetRoles.
            if (!SupportCustomRoles)
            {
                DataSourceInformationManager.BeginTable(sb, UIResources.lblActiveDirectoryGroups, "Container", "title");
                roleNames.ForEach(r => DataSourceInformationManager.AddRow(sb, new[] { r }, "value", "value"));
                DataSourceInformationManager.EndTable(sb);
            }
        }

        /// <summary>
        /// Lists the user's session permissions from SecurityManager, followed by whether entries
        /// may be added in the root folder.
        /// </summary>
        protected virtual void AddSessionsTab(StringBuilder sb)
        {
            if (!ShowSessions)
            {
                return;
            }

            DataSourceInformationManager.BeginTable(sb, UIResources.lblSessions, "Container", "title");

            DataSourceInformationManager.AddRow(sb, UIResources.lblCanAddSessions, SecurityManager.AllowAdd);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanEditSessions, SecurityManager.AllowEdit);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanDeleteSessions, SecurityManager.AllowDelete);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanViewInformation, SecurityManager.CanViewInformations);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblImportSessions, SecurityManager.CanImport);
            DataSourceInformationManager.AddRow(sb, UIResources.lblExportSessions, SecurityManager.CanExport);
            DataSourceInformationManager.AddRow(sb, 3);

            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowAddEntryInRootFolder, RootConnectionManager.CanAddInRoot);

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Appends the application version, the .NET runtime and the Windows user name.
        /// </summary>
        protected virtual void AddSystemInformationTab(StringBuilder sb, UserEntity userEntity)
        {
            string rdmVersion = SystemManager.AssemblyVersion;
            string runningArchitectureBit = SystemManager.RunningArchitectureBit;

            // The architecture suffix is added only when it is non-empty. For example, version "A"
            // with architecture "B" gives "A B".
            if (!string.IsNullOrEmpty(runningArchitectureBit))
            {
                rdmVersion = string.Format("{0} {1}", rdmVersion, runningArchitectureBit);
            }

            DataSourceInformationManager.BeginTable(sb, UIResources.lblSystemInformation, "Container", "title");

            DataSourceInformationManager.AddRow(sb, UIResources.lblVersion, rdmVersion);
            AddRemoteDesktopVersionRow(sb);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDotNetFrameworkVersion, SystemManager.DotNetRunTime);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCurrentUser, SecurityManager.CurrentWindowsUserName);

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Normalises value the same way AddRolesTab normalised the list, then tests for exact
        /// ordinal equality. A null list gives false.
        /// </summary>
        private static bool IsInRole(IEnumerable<string> array, string value)
        {
            if (array == null)
            {
                return false;
            }
            value = DomainManager.TrimDomain(value).ToUpperInvariant();
            return array.Any(i => i == value);
        }

        /// <summary>
        /// Linear scan that returns true when the group ID appears among the role's group IDs.
        /// </summary>
        private bool FindRoleGroupInfo(IEnumerable<Guid> roleGroupInfos, Guid id)
        {
            return roleGroupInfos.Any(g => g == id);
        }
    }
}
