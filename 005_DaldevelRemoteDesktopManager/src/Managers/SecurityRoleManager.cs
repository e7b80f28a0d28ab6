/*
 * Decides what the current user may see and do with connections and with data-source-wide features
 * by resolving role overrides into yes or no answers. Most checks funnel into HasAccess, which
 * grants everything for the private data source and for administrators, returns a per-right
 * default when role security is unsupported, and otherwise reads the connection's own override
 * before walking its inherited groups. GetInheritedAccessInfo repeats that walk but reports, as
 * display text, which group or level decides the result. FilterSecurity uses CanView to drop
 * hidden groups' contents and unviewable entries from a list. All state is static and read from
 * ConnectionManager, SecurityManager and RootConnectionManager at call time.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using System;
using System.Linq;
using System.Text.RegularExpressions;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class SecurityRoleManager
	{
		/// <summary>
		/// Role entries may end with this marker. UserHasRole compares only the text before it with
		/// the user name, and FormatRoles shows only that text, so "ops|u" is matched and displayed
		/// as "ops".
		/// </summary>
		public const string UserSuffix = "|u";
		/// <summary>
		/// False when there is no root connection. Otherwise CanView is asked about the root with
		/// its default of true. FilterSecurity passes this as defaultRootCanView for entries that
		/// have no group.
		/// </summary>
		public static bool CanViewRootDefault { get { return RootConnectionManager.HasRootConnection && CanView(RootConnectionManager.RootConnection); } }
		public static bool IsSupported
		{
			get
			{
				// Without a data source, role security counts as unsupported, so the Can* checks
				// fall back to allowing or to the per-right defaults.
				if (ConnectionManager.DataSource == null) return false;

				// Role support on any source is enough. User-level support counts only on
				// DaldevelServer sources.
				return ConnectionManager.DataSource.Security.IsRoleSupported || (ConnectionManager.DataSource.DataSourceType == DataSourceType.DaldevelServer && ConnectionManager.DataSource.Security.IsUserSupported);
			}
		}

		/// <summary>
		/// A null connection is refused. When roles are unsupported, adding is always allowed.
		/// </summary>
		public static bool CanAdd(Connection connection) =>
			connection != null && (!IsSupported || HasAccess(connection, SecurityRoleRight.CreateConnection));

		/// <summary>
		/// The group is looked up by name. If the lookup yields null, CanAdd returns false.
		/// </summary>
		public static bool CanAddInGroup(string group) =>
			CanAdd(EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(group, false));

		public static bool CanDelete(Connection connection) =>
			connection != null && (!IsSupported || HasAccess(connection, SecurityRoleRight.DeleteConnection));

		public static bool CanDeleteInGroup(string group) =>
			CanDelete(EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(group, false));

		public static bool CanEdit(Connection connection)
		{
			if (connection == null)
				return false;

			if (!IsSupported)
				return true;

			return HasAccess(connection, SecurityRoleRight.ModifyConnection);
		}

		/// <summary>
		/// Unlike CanEdit, there is no null or IsSupported guard here. HasAccess returns the
		/// right's default for a null connection, and that default is true for
		/// EditConnectionInformation.
		/// </summary>
		public static bool CanEditInformation(Connection connection) => HasAccess(connection, SecurityRoleRight.EditConnectionInformation);

		public static bool CanEditInGroup(string group) =>
			CanEdit(EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(group, false));

		/// <summary>
		/// ModifySecurity defaults to false, so only administrators, the private data source or an
		/// explicit grant allow it.
		/// </summary>
		public static bool CanEditSecurity(Connection connection) =>
			HasAccess(connection, SecurityRoleRight.ModifySecurity);

		/// <summary>
		/// Returns whether the current user can execute a connection
		/// </summary>
		/// <param name="askForTemporaryAccess">If true and the user doesn't have access, it will make an access request</param>
		public static CanExecuteResult CanExecute(Connection connection, bool askForTemporaryAccess = false)
		{
			if (connection == null)
				return CanExecuteResult.NotAllowed;

			if (!IsSupported)
				return CanExecuteResult.Authorized;

			// if role has the right, or if higher level has approved this access
			if (HasAccess(connection, SecurityRoleRight.ExecuteRunConnection) ||
				TemporaryAccessManager.IsTemporaryAccessAllowed(connection) && TemporaryAccessManager.CheckForAccessApproved(connection.ID, AccessRequestAction.ExecuteConnection))
				return CanExecuteResult.Authorized;

			// Reached when neither the role right nor an approved temporary access grants
			// execution. Temporary access needs both IsTemporaryAccessAllowed and
			// CheckForAccessApproved, because && binds tighter than ||. Only when
			// askForTemporaryAccess is set does ValidateTemporaryAccess decide the result.
			return askForTemporaryAccess ? TemporaryAccessManager.ValidateTemporaryAccess(connection, AccessRequestAction.ExecuteConnection) : CanExecuteResult.NotAllowed;
		}

		/// <summary>
		/// Returns whether the current user can execute all the given connections
		/// </summary>
		/// <param name="askForTemporaryAccess">If true and the user doesn't have access, it will make an access request (single connection only)</param>
		public static CanExecuteResult CanExecute(Connection[] connections, bool askForTemporaryAccess = false)
		{
			if (connections == null)
				return CanExecuteResult.NotAllowed;

			if (!IsSupported)
				return CanExecuteResult.Authorized;

			// A single connection goes through the single-connection overload, so a temporary
			// access request can still be made. Larger arrays check only the role right.
			if (connections.Length == 1)
			{
				return CanExecute(connections[0], askForTemporaryAccess);
			}

			// An empty array skips the loop and is Authorized. One denied connection denies the
			// whole set.
			foreach (var c in connections)
			{
				if (!HasAccess(c, SecurityRoleRight.ExecuteRunConnection))
					return CanExecuteResult.NotAllowed;
			}

			return CanExecuteResult.Authorized;
		}

		public static bool CanExecuteInventoryReport(Connection connection) => HasAccess(connection, SecurityRoleRight.ExecuteInventoryReport);

		public static bool CanExecuteRemoteTools(Connection connection) => HasAccess(connection, SecurityRoleRight.ExecuteRemoteManagementTool);

		public static bool CanView(Connection connection, bool defaultRootCanView = true)
		{
			if (connection == null)
				return false;

			// Administrators and private connections bypass every override, even before role
			// support is checked.
			if (SecurityManager.IsAdministrator || connection.IsPrivate)
				return true;

			if (!IsSupported)
				return true;

			// RoleOverride set to AllUsersAllowed or AllUsersProhibited settles visibility before
			// ViewOverride is read. Other values fall through.
			switch (connection.Security.RoleOverride)
			{
				case SecurityRoleOverride.AllUsersAllowed:
					return true;

				case SecurityRoleOverride.AllUsersProhibited:
					return false;
			}

			switch (connection.Security.ViewOverride)
			{
				case SecurityRoleOverride.Inherit:
				case SecurityRoleOverride.NoOverride:

					// For a group, FileService.GetDirectoryName of GroupMain is used instead of
					// GroupMain itself.
					var groupMain =
						connection.ConnectionType == ConnectionType.Group ? FileService.GetDirectoryName(connection.GroupMain) : connection.GroupMain;

					// Entries with a non-empty group are visible. Only entries whose value is
					// empty depend on defaultRootCanView. With GroupMain "" and defaultRootCanView
					// false, the entry is hidden.
					return !String.IsNullOrEmpty(groupMain) || defaultRootCanView;

				case SecurityRoleOverride.EnableOverride:
					// The entry is visible only if the user's name, user info ID or one of the
					// current roles appears in ViewRoles.
					return UserHasRole(connection.Security.ViewRoles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);

				case SecurityRoleOverride.AllUsersAllowed:
					return true;

				case SecurityRoleOverride.AllUsersProhibited:
					return false;

				// Unrecognized override values leave the entry visible.
				default:
					return true;
			}
		}

		public static bool CanViewConnectionHistory(Connection connection) => HasAccess(connection, SecurityRoleRight.ViewConnectionHistory);

		public static bool CanViewPassword(Connection connection) => HasAccess(connection, SecurityRoleRight.ViewConnectionPassword);

		public static bool CanViewPasswordHistory(Connection connection)
		{
			// A private connection always allows password history, whether or not the private data
			// source is the current one.
			if (connection != null && connection.IsPrivate)
				return true;

			return HasAccess(connection, SecurityRoleRight.ViewConnectionPasswordHistory);
		}

		public static Connection[] FilterSecurity(Connection[] connectionList)
		{
			// Null or empty input yields a new empty array rather than null.
			if (ArrayUtils.IsNullOrEmpty(connectionList))
				return new Connection[0];
			var count = connectionList.Length;


			Connection[] result;
			// Without role support, or for administrators, only cache-replacement entries are
			// removed.
			if (!IsSupported || SecurityManager.IsAdministrator)
			{
				result = ToFilteredArray(connectionList);
			}
			else
			{
				// Removals happen on this copy, so the foreach over connectionList is not
				// disturbed.
				var connections = connectionList.ToList();
				// Computed once per call, since it calls CanView on the root.
				var canViewRootDefault = CanViewRootDefault;

				//hide all connections under hidden group
				foreach (Connection connection in connectionList)
				{
					// Only non-template groups whose ViewOverride is not NoOverride are checked
					// here. Groups set to Inherit are included.
					if (connection.ConnectionType == ConnectionType.Group && !connection.IsTemplate && connection.Security.ViewOverride != SecurityRoleOverride.NoOverride)
					{
						if (!CanView(connection, canViewRootDefault))
						{
							ConnectionManager.RemoveConnectionsInGroup(connection, connections, false);
						}
					}
				}

				//hide connections with no right to view
				for (int i = connections.Count - 1; i > -1; i--)
				{
					Connection connection = connections[i];
					// Groups and group tabs are kept in this pass. For groups, the pass above
					// decides what happens to their contents.
					if (connection.ConnectionType != ConnectionType.Group
						&& connection.ConnectionType != ConnectionType.GroupTab
						&& !CanView(connection, canViewRootDefault))
					{
						// The loop runs backward, so RemoveAt does not shift entries that have not
						// been visited yet.
						connections.RemoveAt(i);
					}
				}

				result = ToFilteredArray(connections.ToArray());
			}

			if (ProfileManager.IsProfilerLevel(ProfilerLevel.SecurityRoleManager))
			{
				int afterCount = result.Length;
				// The debug line is skipped only when exactly one entry went in and one came out.
				// Input [5] with output [3] logs "FilterSecurity([5]) => [3]".
				if (count != 1 || afterCount != 1)
				{
					ProfileManager.LogDebug(DebugStopwatchManager.IndentMessage($"SecurityRoleManager.FilterSecurity([{count}]) => [{afterCount}]"),
												 ProfilerLevel.SecurityRoleManager);

				}
			}

			return result;
		}

		public static string FormatRoles(string[] roles)
		{
			if (ArrayUtils.IsNullOrEmpty(roles))
			{
				// With no roles selected, the returned text is a prompt, chosen by whether roles
				// or only users can be picked.
				if (!ConnectionManager.DataSource.Security.IsRoleSupported)
				{
					return MsgResources.SelectUsers;
				}
				return MsgResources.SelectRolesOrUsers;
			}

			// A copy is made, so the caller's array keeps its suffixed entries.
			var rolesFormated = roles.ToArray();

			for (int i = 0; i < roles.Length; i++)
			{
				// Split keeps the text before the first suffix. Entries without the suffix pass
				// through unchanged.
				rolesFormated[i] = rolesFormated[i].Split(new string[] { UserSuffix }, StringSplitOptions.None)[0];
			}

			return StringUtils.Concat(rolesFormated, ", ");
		}

		public static InheritedRoleInfo GetDataSourcePermissionAccessInfo(SecurityRoleDataSourceRight right)
		{
			if (!IsSupported)
				return InheritedRoleInfo.Empty;

			// Only the data source settings are read. Unlike HasAccess, an Inherit value is not
			// resolved against the root here.
			var rightCheck = GetPermissions(ConnectionManager.DataSourceSettings, right);

			switch (rightCheck.Override)
			{
				case SecurityRoleOverride.EnableOverride:
					return new InheritedRoleInfo(FormatRoles(rightCheck.Roles), BusinessResources.SecurityRoleOverride_DataSource);

				case SecurityRoleOverride.AllUsersAllowed:
					return new InheritedRoleInfo(SecurityRoleOverride.AllUsersAllowed, BusinessResources.SecurityRoleOverride_DataSource);

				case SecurityRoleOverride.AllUsersProhibited:
					return new InheritedRoleInfo(SecurityRoleOverride.AllUsersProhibited, BusinessResources.SecurityRoleOverride_DataSource);
			}

			// Any other override reports the right's default as Allowed or Disallowed, with the
			// data source as its source.
			return
				!GetDefaultValue(right) ?
					new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Disallowed, BusinessResources.SecurityRoleOverride_DataSource) :
					new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Allowed, BusinessResources.SecurityRoleOverride_DataSource);
		}

		public static bool GetDefaultValue(SecurityRoleDataSourceRight right)
		{
			switch (right)
			{
				case SecurityRoleDataSourceRight.ModifyVault:
				case SecurityRoleDataSourceRight.ManageServerSources:
				case SecurityRoleDataSourceRight.ViewVaults:
				case SecurityRoleDataSourceRight.ManageConnectionsCache:
				case SecurityRoleDataSourceRight.ManageTemporaryAccess:
				case SecurityRoleDataSourceRight.ManageTemplates:
					return true;

				// These legacy flags count only while the data source uses legacy security.
				// Otherwise the right defaults to false.
				case SecurityRoleDataSourceRight.ViewData:
					return (SecurityManager.CustomSecurity.CanViewGlobalLogs && ConnectionManager.DataSourceSettings.UseLegacySecurity);

				case SecurityRoleDataSourceRight.ExportData:
					return (SecurityManager.CustomSecurity.CanExport && ConnectionManager.DataSourceSettings.UseLegacySecurity);

				case SecurityRoleDataSourceRight.ImportData:
					return (SecurityManager.CustomSecurity.CanImport && ConnectionManager.DataSourceSettings.UseLegacySecurity);

				default:
					return false;
			}
		}

		/// <summary>
		/// Four rights default to false. Every other connection right defaults to true.
		/// </summary>
		public static bool GetDefaultValue(SecurityRoleRight right)
		{
			switch (right)
			{
				case SecurityRoleRight.ViewConnectionPassword:
				case SecurityRoleRight.ModifySecurity:
				case SecurityRoleRight.ViewConnectionPasswordHistory:
				case SecurityRoleRight.ViewConnectionHistory:
					return false;

				default:
					return true;
			}
		}

		public static InheritedRoleInfo GetInheritedAccessInfo(Connection connection, SecurityRoleRight right, bool isNewEntry = false)
		{
			if (!IsSupported)
				return InheritedRoleInfo.Empty;

			if (connection == null)
				return InheritedRoleInfo.Empty;

			var rightCheck = GetPermissions(connection, right);

			Connection[] groups;
			int groupsLength;
			var roleOverride = rightCheck.Override;

			switch (roleOverride)
			{
				case SecurityRoleOverride.Inherit:
				case SecurityRoleOverride.NoOverride:
					{
						// The same inherited groups that HasAccess walks, so the reported source
						// matches the access decision.
						groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
						groupsLength = groups.Length;

						if (connection.ConnectionType == ConnectionType.Group && !isNewEntry)
						{
							// For an existing group, the last array element is left out of the
							// walk. With three groups, groupsLength becomes 2 and indices 1 then 0
							// are checked.
							groupsLength--;
						}

						for (int i = groupsLength - 1; i > -1; i--)
						{
							Connection group = groups[i];

							if (group == null)
								continue;

							rightCheck = GetPermissions(group, right);

							// Inherit, and any value not listed, such as NoOverride, moves on to
							// the next group. The first decisive group is named as the source.
							switch (rightCheck.Override)
							{
								case SecurityRoleOverride.Inherit:
									break;

								case SecurityRoleOverride.AllUsersAllowed:
									return new InheritedRoleInfo(SecurityRoleOverride.AllUsersAllowed, group.Name);

								case SecurityRoleOverride.EnableOverride:
									return new InheritedRoleInfo(FormatRoles(rightCheck.Roles), group.Name);

								case SecurityRoleOverride.AllUsersProhibited:
									return new InheritedRoleInfo(SecurityRoleOverride.AllUsersProhibited, group.Name);
							}
						}

						// No group decided, so the right's default is reported as coming from the
						// root.
						return
							!GetDefaultValue(right) ?
							new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Disallowed, BusinessResources.ConnectionType_Root) :
							new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Allowed, BusinessResources.ConnectionType_Root);
					}

				// The connection's own setting decides, so the source text is empty.
				case SecurityRoleOverride.EnableOverride: return new InheritedRoleInfo(FormatRoles(rightCheck.Roles), string.Empty);
				case SecurityRoleOverride.AllUsersAllowed: return new InheritedRoleInfo(SecurityRoleOverride.AllUsersAllowed, string.Empty);
				case SecurityRoleOverride.AllUsersProhibited: return new InheritedRoleInfo(SecurityRoleOverride.AllUsersProhibited, string.Empty);

				default: return InheritedRoleInfo.Empty;
			}
		}

		public static PermissionSecurityRoleInfo GetPermissions(Connection connection, SecurityRoleRight right)
		{
			if (connection == null)
				return null;

			// Per-right roles are read only while the role override is enabled. Otherwise the
			// whole connection's RoleOverride stands for every right.
			if (connection.Security.RoleOverride == SecurityRoleOverride.EnableOverride)
				return connection.Security.GetPermissions(right);

			return new PermissionSecurityRoleInfo(right) { Override = connection.Security.RoleOverride };
		}

		public static bool HasAccess(SecurityRoleDataSourceRight right)
		{
			// On the private data source, only export and import are granted outright. Other
			// rights continue to the checks below.
			if (PrivateConnectionManager.IsCurrent && (right == SecurityRoleDataSourceRight.ExportData || right == SecurityRoleDataSourceRight.ImportData))
				return true;

			if (SecurityManager.IsAdministrator)
				return true;

			var defaultValue = GetDefaultValue(right);

			// Without role support or a root connection, the per-right default applies.
			if (!IsSupported || !RootConnectionManager.HasRootConnection)
				return defaultValue;

			var roleOverride = GetPermissions(ConnectionManager.DataSourceSettings, right);

			// Inherit at the data source level defers to the root's own setting. If the root also
			// says Inherit, the default is returned.
			if (roleOverride.Override == SecurityRoleOverride.Inherit)
				roleOverride = GetPermissions(RootConnectionManager.RootConnection.Root, right);


			switch (roleOverride.Override)
			{
				case SecurityRoleOverride.EnableOverride:
					return UserHasRole(roleOverride.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);

				case SecurityRoleOverride.AllUsersAllowed:
					return true;

				case SecurityRoleOverride.AllUsersProhibited:
					return false;

				case SecurityRoleOverride.Inherit:
					return defaultValue;
			}

			// NoOverride and any unlisted value fall back to the default.
			return defaultValue;
		}

		public static bool HasAccess(Connection connection, SecurityRoleRight right)
		{
			// On the private data source, every connection right is granted.
			if (PrivateConnectionManager.IsCurrent)
				return true;

			if (SecurityManager.IsAdministrator)
				return true;

			var defaultValue = GetDefaultValue(right);

			if (!IsSupported)
				return defaultValue;

			if (connection == null)
				return defaultValue;

			var roleOverride = GetPermissions(connection, right);

			Connection[] groups;
			switch (roleOverride.Override)
			{
				case SecurityRoleOverride.Inherit:
				case SecurityRoleOverride.NoOverride:
					{
						groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
						// Walks the inherited groups from the last array element back to the
						// first. The first group with AllUsersAllowed, EnableOverride or
						// AllUsersProhibited decides, and the others are skipped.
						for (int i = groups.Length - 1; i > -1; i--)
						{
							var group = groups[i];

							if (group == null)
								continue;
							var rightCheck = GetPermissions(group, right);

							switch (rightCheck.Override)
							{
								case SecurityRoleOverride.Inherit:
									break;

								case SecurityRoleOverride.AllUsersAllowed:
									return true;

								case SecurityRoleOverride.EnableOverride:
									return UserHasRole(rightCheck.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);

								case SecurityRoleOverride.AllUsersProhibited:
									return false;
							}
						}

						// No group decided, so the right's default applies.
						return defaultValue;
					}

				case SecurityRoleOverride.EnableOverride:
					return UserHasRole(roleOverride.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);

				case SecurityRoleOverride.AllUsersAllowed:
					return true;

				case SecurityRoleOverride.AllUsersProhibited:
					return false;

				default:
					return defaultValue;
			}
		}

		public static bool UserHasRole(string[] roles, string userInfoID, string userName)
		{
			foreach (var role in roles)
			{
				// The name is compared case-insensitively after stripping the suffix. The user
				// info ID and the current roles below must match exactly.
				if (String.Compare(role.Split(new string[] { UserSuffix }, StringSplitOptions.None)[0], userName, StringComparison.InvariantCultureIgnoreCase) == 0)
					return true;

				if (role == userInfoID || SecurityManager.CurrentRoles.Contains(role))
					return true;
			}

			// Also the result for an empty roles array.
			return false;
		}

		private static PermissionDataSourceSecurityRoleInfo GetPermissions(DataSourceSettings dataSourceSettings, SecurityRoleDataSourceRight right)
		{
			return dataSourceSettings.GetPermissions(right);
		}

		private static PermissionDataSourceSecurityRoleInfo GetPermissions(RootConnection connection, SecurityRoleDataSourceRight right)
		{
			return connection.GetPermissions(right);
		}

		private static Connection[] ToFilteredArray(Connection[] result)
		{
			// Entries marked ReplaceVisibleConnection are removed. A new array is returned in
			// every case, never the caller's own.
			if (result.Any(c => c.IntelligentCacheAction == IntelligentCacheAction.ReplaceVisibleConnection))
			{
				return result.Where(c => c.IntelligentCacheAction != IntelligentCacheAction.ReplaceVisibleConnection).ToArray();
			}
			return result.ToArray();
		}
	}
}
