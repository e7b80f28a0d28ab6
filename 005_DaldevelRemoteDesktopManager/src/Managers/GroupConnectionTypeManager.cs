/*
 * Provides static helpers for group (folder) entries and the group paths that place connections in
 * the tree. A group path nests levels with backslashes, and one connection can belong to several
 * paths joined by semicolons. The static constructor fills the descriptor registry that Find and
 * IsSupported search. Query methods filter the data-source, private-vault or UI engine connection
 * lists by group path. TrimGroupsFromSelection, GetSelectedGroups and DoTrimGroup rewrite the
 * group paths of selected connections relative to the selected groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class GroupConnectionTypeManager
	{
		/// <summary>
		/// The descriptor is found by group type and sub-type; an unknown pair yields false without
		/// consulting SupportService.
		/// </summary>
		public static Boolean IsSupported(GroupConnection connection)
		{
			GroupConnectionTypeDescriptor groupDescriptor = GroupConnectionTypeManager.Find(connection.GroupType, connection.ConnectionSubType);
			return groupDescriptor != null && SupportService.IsSupported(groupDescriptor);
		}

		public static Boolean IsSupported(GroupConnectionType type, String subType)
		{
			GroupConnectionTypeDescriptor groupDescriptor = GroupConnectionTypeManager.Find(type, subType);
			return groupDescriptor != null && SupportService.IsSupported(groupDescriptor);
		}

		/// <summary>
		/// Runs Load before the first member access, so Default and Descriptors are set before Find
		/// or IsSupported walks the registry.
		/// </summary>
		static GroupConnectionTypeManager()
		{
			GroupConnectionTypeManager.Load();
		}

		/// <summary>
		/// Set once in Load; the same instance is the first entry of Descriptors.
		/// </summary>
		public static GroupFolderConnectionTypeDescriptor Default { get; private set; }

		public static GroupConnectionTypeDescriptor[] Descriptors { get; private set; }

		/// <summary>
		/// Splits the connection's group string on semicolons, drops the entry equal to
		/// currentGroup (case-sensitive), and joins the rest with semicolons. Example: Group
		/// "A;B\C;D" with currentGroup "B\C" becomes "A;D".
		/// </summary>
		public static void DeleteMultiGroups(Connection connection, string currentGroup)
		{
			String[] multiGroups = GroupConnectionTypeManager.GetMultiGroups(connection.Group);
			List<String> groupList = new List<String>();

			if (!ArrayUtils.IsNullOrEmpty(multiGroups))
			{
				groupList.AddRange(multiGroups);
			}

			// List.Remove drops only the first match; when the string held a semicolon,
			// GetMultiGroups has already removed duplicates through SanitizeGroup.
			if (groupList.IndexOf(currentGroup) > -1)
			{
				groupList.Remove(currentGroup);
			}

			connection.Group = StringUtils.Concat(groupList.ToArray(), ";");
		}

		/// <summary>
		/// Acts only on group connections whose details are virtual: it saves the group to the
		/// current data source, then refreshes so the connection lists include the saved record;
		/// the refresh must follow the save.
		/// </summary>
		public static void EnsureNonVirtualGroup(Connection connection)
		{
			if (connection == null || connection.ConnectionType != ConnectionType.Group || !connection.GroupDetails.IsVirtual) { return; }

			ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection, null, ConnectionDataSourceDestination.Auto, true);

			ConnectionManager.RefreshConnections();
		}

		/// <summary>
		/// Null and empty sub-types compare as equal, and sub-types match case-insensitively. The
		/// scan returns the first match in Descriptors order, or null when nothing matches.
		/// </summary>
		public static GroupConnectionTypeDescriptor Find(GroupConnectionType connectionType, String connectionSubType)
		{
			String subType = StringUtils.NullToEmpty(connectionSubType).ToUpper();

			foreach (GroupConnectionTypeDescriptor descriptor in GroupConnectionTypeManager.Descriptors)
			{
				if (descriptor != null && descriptor.ConnectionType == connectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == subType) { return descriptor; };
			}

			return null;
		}

		/// <summary>
		/// A non-group connection comes back alone. For a group, this collects every connection in
		/// the private-vault or data-source engine, chosen by IsPrivate, whose GroupMain equals the
		/// group's path or lies below it. A matching group record is included too.
		/// </summary>
		public static Connection[] GetFolderConnections(Connection connection)
		{
			if (connection.ConnectionType != ConnectionType.Group)
			{
				return new[] {connection};
			}

			String group = connection.GroupMain;
            List<Connection> result = new List<Connection>();



            foreach (Connection item in connection.IsPrivate ? EngineCurrencyManager.PrivateVaultEngine.Connections : EngineCurrencyManager.DataSourceEngine.Connections)
            {
                if (!string.IsNullOrEmpty(item.GroupMain))
                {
                    // The separator is appended before the prefix test: for group "Clients\A",
                    // "Clients\A" and "Clients\A\Web" match, but "Clients\AB" does not.
                    if (item.GroupMain == group || item.GroupMain.StartsWith(group + @"\", StringComparison.InvariantCulture))
                    {
                        result.Add(item);
                    }
                }
            }

            return result.ToArray();
		}

		public static DataConnectionString GetConnectionString(Connection connection)
		{
			// Only group connections carry a connection string; null input and other types yield
			// null.
			if (connection == null) { return null; } if (connection.ConnectionType != ConnectionType.Group) { return null; }

			return connection.GroupDetails.ToDataConnectionString();
		}

		/// <summary>
		/// Returns the given connections plus the group record for each ancestor path level that is
		/// not already among them, sorted by ToString. A first pass records the group entries
		/// present. A second pass splits each distinct GroupMain into its levels through
		/// SplitGroup, which adds the records that are missing.
		/// </summary>
		public static Connection[] GetConnectionsWithGroups(Connection[] connections)
		{
			List<Connection> result = new List<Connection>();
			result.AddRange(connections);

			// Keys have one trailing backslash removed by TrimSlash, so "A\B\" and "A\B" count as
			// one group.
			Hashtable groups = new Hashtable();
			foreach (Connection connection in connections)
			{
				if (!String.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.Group && !groups.ContainsKey(TrimSlash(connection.GroupMain)))
				{
					groups.Add(TrimSlash(connection.GroupMain), connection.GroupMain);
				}
			}

			// Records the GroupMain values already split, so each distinct path is expanded only
			// once.
			Hashtable splittedGroups = new Hashtable();
			foreach (Connection connection in connections)
			{
				if (!String.IsNullOrEmpty(connection.GroupMain) && !splittedGroups.ContainsKey(connection.GroupMain))
				{
					if (ConnectionDefinitionManager.IsSessionType(connection, true) || ConnectionDefinitionManager.IsGroupType(connection, true) || ConnectionDefinitionManager.IsDataEntryType(connection, true) || ConnectionDefinitionManager.IsCredentialType(connection, true) || ConnectionDefinitionManager.IsCredentialType(connection, true))
					{
						GroupConnectionTypeManager.SplitGroup(connection.GroupMain, splittedGroups, groups, result);
					}

				}
			}

			// Entries from SplitGroup may be null when no group record exists; those are left out
			// before sorting.
			return result.Where(c => c != null).OrderBy(c => c.ToString()).ToArray();
		}

		/// <summary>
		/// Reads the engine cache and skips group entries. An empty groupName returns only
		/// ungrouped entries; otherwise it returns entries in that group or nested below it.
		/// </summary>
		public static Connection[] GetCurrentConnections(String groupName, Boolean isPrivateVault)
		{
			Connection[] connections = GroupConnectionTypeManager.GetConnectionsCache(isPrivateVault);

			List<Connection> result = new List<Connection>();
			// With groupName "Web", "Web\Prod" matches but "Website" does not.
			String withSeperator = groupName + @"\";

			foreach (Connection connection in connections)
			{
				if (connection.ConnectionType == ConnectionType.Group) { continue; }

				if (String.IsNullOrEmpty(groupName))
				{
					if (String.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType != ConnectionType.Group)
					{
						result.Add(connection);
					}
				}
                else if (connection.GroupMain == groupName || connection.GroupMain.StartsWith(withSeperator))
                {
                    result.Add(connection);
                }
			}

			return result.ToArray();
		}

		/// <summary>
		/// Same filter as GetCurrentConnections, but a non-empty groupName also keeps group entries
		/// in or below that group. With an empty groupName, group entries are still left out.
		/// </summary>
		public static Connection[] GetCurrentConnectionsWithGroups(String groupName, Boolean isPrivateVault)
		{
			Connection[] connections = GroupConnectionTypeManager.GetConnectionsCache(isPrivateVault);

			List<Connection> result = new List<Connection>();
			String withSeperator = groupName + @"\";

			foreach (Connection connection in connections)
			{
				if (String.IsNullOrEmpty(groupName))
				{
					if (String.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType != ConnectionType.Group)
					{
						result.Add(connection);
					}
				}
                else if (connection.GroupMain == groupName || connection.GroupMain.StartsWith(withSeperator))
                {
                    result.Add(connection);
                }
			}

			return result.ToArray();
		}

		/// <summary>
		/// Maps the group's default action to an open mode. Default falls back to the global
		/// option, and if that is also Default the result is OpenOrFocus. Example: a group set to
		/// Open returns OpenWithCredentials whatever the option says.
		/// </summary>
		public static OpenConnectionMode GetDefaultAction(Connection connection)
		{
			if (connection == null) { return OpenConnectionMode.Default; }

			GroupEntryAction action = connection.GroupDetails.DefaultAction;

			if (action == GroupEntryAction.Default)
			{
				action = OptionService.Options.DefaultGroupEntryAction;
			}

			switch (action)
			{
				case GroupEntryAction.Default:
					return OpenConnectionMode.OpenOrFocus;

				case GroupEntryAction.Synchronize:
					return OpenConnectionMode.OpenOrFocus;

				case GroupEntryAction.Open:
					return OpenConnectionMode.OpenWithCredentials;

				case GroupEntryAction.Nothing:
					return OpenConnectionMode.Default;

				case GroupEntryAction.HostMatching:
					return OpenConnectionMode.OpenWithCredentialsAndVault;

				default:
					return OpenConnectionMode.Default;
			}
		}

		public static String GetHost(Connection connection)
		{
			if (connection == null) { return null; }

			return connection.GroupDetails.Host;
		}

		public static String GetHostDomain(Connection connection)
		{
			if (connection == null) { return null; }

			return connection.GroupDetails.Domain;
		}

		/// <summary>
		/// For Active Directory console groups, a non-empty console password wins. In every other
		/// case the group details password is returned.
		/// </summary>
		public static String GetHostPassword(Connection connection)
		{
			if (connection == null) { return null; }

            var password = String.Empty;

            if (connection.GroupDetails.GroupType == GroupConnectionType.ActiveDirectoryConsole)
            {
                password = connection.ActiveDirectoryConsole.Password;
            }

            if (!String.IsNullOrEmpty(password))
            {
                return password;
            }

			return connection.GroupDetails.Password;
        }

		/// <summary>
		/// Same precedence as GetHostPassword: a non-empty Active Directory console user name wins
		/// over the group details one.
		/// </summary>
		public static String GetHostUserName(Connection connection)
		{
			if (connection == null) { return null; }

            var userName = String.Empty;

            if (connection.GroupDetails.GroupType == GroupConnectionType.ActiveDirectoryConsole)
            {
                userName = connection.ActiveDirectoryConsole.UserName;
            }

            if (!String.IsNullOrEmpty(userName))
            {
                return userName;
            }

            return connection.GroupDetails.UserName;
		}

		public static String GetHostWithPort(Connection connection)
		{
			if (connection == null) { return null; }

			return connection.GroupDetails.Host;
		}

        /// <summary>
        /// Builds the chain of groups whose settings a connection can inherit, outermost first. The
        /// root connection comes first for non-private entries when one exists. Next comes one
        /// group record per level of the chosen path, then the parent itself when includeParent is
        /// set. A null connection yields an empty array.
        /// </summary>
        public static Connection[] GetInheritedGroups(Connection connection, bool includeParent = false)
        {
            if (connection == null)
            {
                return new Connection[0];
            }

            List<Connection> connections = new List<Connection>();

            if (!connection.IsPrivate && RootConnectionManager.HasRootConnection)
            {
                connections.Add(RootConnectionManager.RootConnection);
            }

            Connection parentConnection = null;
            var group = "";

            // With includeParent, the parent, when found, replaces the connection, so its own
            // group path is split and the parent is appended at the end. Without a parent, the
            // connection's own path is used.
            if (includeParent)
            {
                parentConnection = EngineCurrencyManager.DataSourceEngine.FindConnectionParent(connection);

                if (parentConnection != null)
                {
                    connection = parentConnection;
                }

                group = connection.GroupMain;
            }
            else if (connection.IsChild) // in this case, we need the parent's group since we don't care about the parent itself
            {
                // If the parent of a child cannot be found, group stays empty and only the root,
                // if any, plus whatever SplitInGroupConnections returns for an empty path are
                // included.
                parentConnection = EngineCurrencyManager.DataSourceEngine.FindConnectionParent(connection);

                if (parentConnection != null)
                {
                    group = parentConnection.GroupMain;
                }
            }
            else
            {
                group = connection.GroupMain;
            }

            // allowNull is false, so a level with no stored record gets a group connection from
            // CreateGroupConnection and no entry is null.
            Connection[] connectionGroups = GroupConnectionTypeManager.SplitInGroupConnections(group, false, connection.IsPrivate);
            connections.AddRange(connectionGroups);

            if (parentConnection != null && includeParent)
            {
                connections.Add(parentConnection);
            }

            return connections.ToArray();
        }

		/// <summary>
		/// Null or empty input returns a one-element array holding that same value, not an empty
		/// array. A string with semicolons is sanitized first. Example: "A\;B ;A" becomes "A;B" and
		/// then ["A","B"].
		/// </summary>
		public static String[] GetMultiGroups(String group)
		{
			if (String.IsNullOrEmpty(group))
			{
				return new String[] {group};
			}

			if (group.Contains(";"))
			{
                return SanitizeGroup(group)
                    .Split(new char[] { ';' });
			}
			else
			{
				return new String[] {group};
			}
		}

		/// <summary>
		/// Any trailing slash is removed before FileService takes the directory part; a null result
		/// becomes an empty string.
		/// </summary>
		public static String GetParentGroup(String group)
		{
			// Handle empty groups
			if (String.IsNullOrEmpty(group)) { return String.Empty;}

			// Return empty string is null
			return StringUtils.NullToEmpty(FileService.GetDirectoryName(StringUtils.RemoveTraillingSlash(group)));
		}

		/// <summary>
		/// Returns the cached entries that have no group, excluding group and HtmlImport entries
		/// and null slots.
		/// </summary>
		public static Connection[] GetRootConnections(Boolean isPrivateVault)
		{
			try
			{
				Connection[] connections = GroupConnectionTypeManager.GetConnectionsCache(isPrivateVault);

				List <Connection> result = new List<Connection>();

				foreach (Connection connection in connections)
				{
					if (connection == null) { continue; }

					// Connections without group are added to the main tree view
					if (String.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.HtmlImport)
					{
						result.Add(connection);
					}
				}

				return result.ToArray();
			}
			catch (NullReferenceException)
			{
				return new Connection[0];
			}
		}

		/// <summary>
		/// Concatenates "Group", the enum name and the sub-type. Example: a type named X with
		/// sub-type "Y" gives "GroupXY"; with an empty sub-type it gives "GroupX".
		/// </summary>
		public static String GetTypeID(GroupConnectionType connectionType, String connectionSubType)
		{
			if (String.IsNullOrEmpty(connectionSubType)) { return "Group" + connectionType.ToString(); }
			return "Group" + connectionType.ToString() + connectionSubType;
		}

		/// <summary>
		/// True only when department filters are active and at least one of the group's paths is
		/// neither a department nor nested under one. Example: departments ["Sales"] and group
		/// "Sales\East;HR" give true because of "HR".
		/// </summary>
		public static Boolean IsCrossDepartment(String groupName)
		{
			if (String.IsNullOrEmpty(groupName)) { return false;}

			if (!ConnectionService.DataSource.Filters.HasDepartments) { return false;}

			String[] groups = GroupConnectionTypeManager.GetMultiGroups(groupName);
			String[] departments = ConnectionService.DataSource.Filters.Departments;

			return groups.Any(g => !departments.Any(f => g == f || g.StartsWith(f + @"\")));
		}

		/// <summary>
		/// Templates and non-group entries are never duplicates. The engine follows
		/// PrivateConnectionManager.IsCurrent. Any group found under the same Group with a
		/// different ID counts as a duplicate, and the warning is shown unless silent.
		/// </summary>
		public static Boolean IsDuplicate(Connection connection, Boolean isTemplate, Boolean silent = true)
		{
			if (isTemplate) { return false; }
			if (!ConnectionDefinitionManager.IsGroupType(connection, false)) { return false;}

			ConnectionEngine engine = PrivateConnectionManager.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine : EngineCurrencyManager.DataSourceEngine;

			Connection[] connections = engine.FindConnectionGroups(connection.Group);

			if (connections != null)
			{
				foreach (Connection connectionFound in connections)
				{
					if (connectionFound.ID != connection.ID)
					{
						if (silent) { return true; }
						UIService.ShowWarningMessage(MsgResources.CantDuplicateGroupWithTheSameName, false);
						return true;
					}
				}
			}

			// The protected-name check runs after the duplicate search; its warning is shown even
			// when silent is true.
			if (engine.DataSource.IsProtectedGroup(connection))
			{
				UIService.ShowWarningMessage(MsgResources.YouDontHaveTheRightToAddAGroupWithThisName, false);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds currentGroup to the semicolon list when it is not already present; a null
		/// currentGroup is treated as empty.
		/// </summary>
		public static void MergeMultiGroups(Connection currentConnection, String currentGroup)
		{
			if (currentConnection == null) { return; }

			currentGroup = StringUtils.NullToEmpty(currentGroup);

			String[] multiGroups = GroupConnectionTypeManager.GetMultiGroups(currentConnection.Group);
			List<String> groupList = new List<String>();

			if (!ArrayUtils.IsNullOrEmpty(multiGroups))
			{
				groupList.AddRange(multiGroups);
			}

			if (groupList.IndexOf(currentGroup) < 0)
			{
				groupList.Add(currentGroup);
			}

			currentConnection.Group = StringUtils.Concat(groupList.ToArray(), ";");
		}

		/// <summary>
		/// Rewrites only paths that contain a doubled backslash or start or end with one, and drops
		/// the empty segments. Example: "\A\\B\" becomes "A\B".
		/// </summary>
		public static void NormalizeGroup(Connection connection)
		{
			if (connection == null) { return; }
			if (String.IsNullOrEmpty(connection.Group)) { return; }
			if (!connection.Group.Contains(@"\\") && connection.Group[0] != '\\' && connection.Group[connection.Group.Length - 1] != '\\') { return; }

			connection.Group = String.Join(@"\", connection.Group.Split('\\').Where(val => !String.IsNullOrEmpty(val)).ToArray());
		}

        /// <summary>
        /// Each semicolon item loses any trailing mix of spaces and backslashes, and repeated items
        /// are removed. Example: "A\ ;B;A" becomes "A;B". Null or empty input is returned
        /// unchanged.
        /// </summary>
        public static string SanitizeGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return group;
            }

            return group
                .Split(new char[] { ';' })
                .Select(t => string.IsNullOrEmpty(t) ? t : t.TrimEnd(new char[] { ' ', '\\' }))
                .Distinct()
                .Aggregate((p, n) => $"{p};{n}");
        }

        /// <summary>
        /// Ignored for null or non-group connections.
        /// </summary>
        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
		{
			if (connection == null) { return; }

			if (connection.ConnectionType != ConnectionType.Group) { return; }
            
            connection.GroupDetails.SetConnectionString(connectionString);
        }

		public static void SetHost(Connection connection, String host)
		{
			if (connection == null) { return; }

			connection.GroupDetails.Host = host;
        }

		public static void SetHostDomain(Connection connection, String domain)
		{
			if (connection == null) { return; }

			connection.GroupDetails.Domain = domain;
        }

		/// <summary>
		/// Returns false only for a null connection; otherwise the password is stored and true is
		/// returned.
		/// </summary>
		public static Boolean SetHostPassword(Connection connection, String password)
		{
			if (connection == null) { return false; }

			connection.GroupDetails.Password = password;
            return true;
        }

		public static Boolean SetHostUserName(Connection connection, String userName)
		{
			if (connection == null) { return false; }

			connection.GroupDetails.UserName = userName;
            return true;
        }

		public static void SetHostWithPort(Connection connection, String host)
		{
			if (connection == null) { return; }

			connection.GroupDetails.Host = host;
        }

		public static void SetMultiGroups(Connection currentConnection, String[] groupList)
		{
			if (ArrayUtils.IsNullOrEmpty(groupList)) { currentConnection.Group = String.Empty; }

			currentConnection.Group = StringUtils.Concat(groupList, ";");
        }

		/// <summary>
		/// Splits the path into its levels with Connection.SplitGroup and returns one entry per
		/// level in that order. Each entry is looked up in the private-vault or data-source engine.
		/// A level with no record is null when allowNull is set; otherwise it is created by
		/// CreateGroupConnection.
		/// </summary>
		public static Connection[] SplitInGroupConnections(String groupName, Boolean allowNull, Boolean isPrivateVaultConnection = false)
		{
			String[] groups = Connection.SplitGroup(groupName);
			List<Connection> result = new List<Connection>();

			foreach (String currentGroup in groups)
			{
				Connection connection;

				if (isPrivateVaultConnection)
				{
					connection = EngineCurrencyManager.PrivateVaultEngine.FindConnectionGroup(currentGroup, true);
				}
				else
				{
					connection = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(currentGroup, true);
				}

				if (connection == null && !allowNull)
				{
					connection = ConnectionManager.CreateGroupConnection(currentGroup);
				}

				result.Add(connection);
			}

			return result.ToArray();
		}

		/// <summary>
		/// When any given connection is a group, the selection is first narrowed by
		/// GetSelectedGroups to its outermost groups. Each non-group connection then keeps only its
		/// paths that start with a remaining selection entry's GroupMain, joined with semicolons,
		/// or gets an empty group if none match. Finally DoTrimGroup rewrites paths relative to
		/// each selection entry.
		/// </summary>
		public static void TrimGroupsFromSelection(Connection[] connections, Connection[] currentSelection)
		{
			if (ArrayUtils.IsNullOrEmpty(connections)) { return; }

			Boolean groupSelected = false;

			foreach (Connection connection in connections)
			{
				if (ConnectionDefinitionManager.IsGroupType(connection, false))
				{
					groupSelected = true;
					break;
				}
			}

			Connection[] currentSelectionToTrim = currentSelection;

			if (groupSelected)
			{
				currentSelectionToTrim = GroupConnectionTypeManager.GetSelectedGroups(currentSelection);
			}

			foreach (Connection connection in connections)
			{
				if (!ConnectionDefinitionManager.IsGroupType(connection, false))
				{
					List<String> groups = new List<String>();

					foreach (Connection currentConnection in currentSelectionToTrim)
					{
						String divider = currentConnection.GroupMain;

						foreach (String connectionGroup in connection.Groups)
						{
							if (!String.IsNullOrEmpty(divider) && connectionGroup.StartsWith(divider))
							{
								groups.Add(connectionGroup);
							}
						}
					}

					if (groups.Count > 0)
					{
						String connectionGroup = String.Empty;

						foreach (String setGroup in groups)
						{
							if (String.IsNullOrEmpty(connectionGroup))
							{
								connectionGroup += setGroup;
							}
							else
							{
								connectionGroup = String.Concat(connectionGroup, ";", setGroup);
							}
						}

						connection.Group = connectionGroup;
					}
					else
					{
						connection.Group = String.Empty;
					}
				}
			}

			foreach (Connection connection in currentSelectionToTrim)
			{
				String currentGroup = connection.GroupMain;
				GroupConnectionTypeManager.DoTrimGroup(connections, currentGroup, groupSelected);
			}
		}

		/// <summary>
		/// Takes the first and last segments of currentGroup. When a group was selected, the full
		/// currentGroup in a matching connection's main path is replaced by its last segment, so
		/// the group keeps its own name. Example: "Clients\Acme" turns "Clients\Acme\Web" into
		/// "Acme\Web". Without a selected group, the replacement is empty.
		/// </summary>
		private static void DoTrimGroup(IEnumerable<Connection> connections, String currentGroup, Boolean groupSelected)
		{
			if (currentGroup == null) {currentGroup = String.Empty;}

			String[] lastCurrentGroup = currentGroup.Split('\\');
			String varLastCurrentGroupString = lastCurrentGroup[lastCurrentGroup.Length - 1];
			String varFirstCurrentGroupString = lastCurrentGroup[0];

			if (!groupSelected)
			{
				varLastCurrentGroupString = String.Empty;
			}

			foreach (Connection connection in connections)
			{
				// An ungrouped connection with nothing to substitute gets an empty group, which
				// turns a null group into an empty string.
				if (String.IsNullOrEmpty(connection.Group) && String.IsNullOrEmpty(varLastCurrentGroupString))
				{
					connection.Group = String.Empty;
				}
				else
				{

					String divider = connection.GroupMain.Split('\\')[0];
					// Only connections whose top-level segment equals the first segment of
					// currentGroup are rewritten.
					if (divider != varFirstCurrentGroupString) { continue; }

					// The group list is read before the main path changes, so indexes from 1
					// onward still hold the original secondary groups appended below.
					String[] groupList = connection.Groups;

					if (!String.IsNullOrEmpty(currentGroup))
					{
						connection.Group = connection.GroupMain.Replace(currentGroup, varLastCurrentGroupString);
					}

					for (Int32 i = 1; i < groupList.Length; i++)
					{
						connection.Group += @";" + groupList[i];
					}

				}
			}



		}

		/// <summary>
		/// Non-private lookups read the current UI engine's cache, not DataSourceEngine; private
		/// lookups read PrivateConnectionManager's engine.
		/// </summary>
		private static Connection[] GetConnectionsCache(Boolean isPrivateVault)
		{
			Connection[] connections;

			if (!isPrivateVault)
			{
				connections = EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
			}
			else
			{
				connections = PrivateConnectionManager.Engine.ConnectionsCache;
			}

			return connections;
		}

		/// <summary>
		/// Starts from the whole selection, drops non-group entries, and removes the longer path of
		/// any two groups where one path is a prefix of the other, keeping the outermost groups.
		/// Example: [group "A", group "A\B", entry X] returns [group "A"]. Two groups with the same
		/// path are both kept.
		/// </summary>
		private static Connection[] GetSelectedGroups(Connection[] currentSelection)
		{
			if (ArrayUtils.IsNullOrEmpty(currentSelection)) { return new Connection[0]; }
			List<Connection> selectedGroups = currentSelection.ToList();

			for (Int32 i = 0; i < (currentSelection.Length - 1); i++)
			{
				Connection currentConnection = currentSelection[i];

				if (currentConnection.ConnectionType != ConnectionType.Group)
				{
					selectedGroups.Remove(currentConnection);
				}
				else
				{
					for (Int32 j = 1; j < currentSelection.Length; j++)
					{
						Connection connectionCompare = currentSelection[j];

						if (connectionCompare.ConnectionType != ConnectionType.Group)
						{
							selectedGroups.Remove(connectionCompare);
						}
						else if (connectionCompare.GroupMain.StartsWith(currentConnection.GroupMain) || currentConnection.GroupMain.StartsWith(connectionCompare.GroupMain))
						{
							if (currentConnection.GroupMain.Length > connectionCompare.GroupMain.Length)
							{
								selectedGroups.Remove(currentConnection);
							}
							else if (connectionCompare.GroupMain.Length > currentConnection.GroupMain.Length)
							{
								selectedGroups.Remove(connectionCompare);
							}
						}
					}
				}
			}

			return selectedGroups.ToArray();
		}

		/// <summary>
		/// The folder descriptor is placed first, so Find returns it ahead of any later descriptor
		/// with the same type and sub-type.
		/// </summary>
		private static void Load()
		{
			GroupConnectionTypeManager.Default = new GroupFolderConnectionTypeDescriptor();

			GroupConnectionTypeManager.Descriptors = new GroupConnectionTypeDescriptor[] {GroupConnectionTypeManager.Default, new GroupWorkstationConnectionTypeDescriptor(), new GroupServerConnectionTypeDescriptor(), new GroupSiteConnectionTypeDescriptor(), new GroupDeviceConnectionTypeDescriptor(), new GroupPrinterConnectionTypeDescriptor(), new GroupCustomerConnectionTypeDescriptor(), new GroupCompanyConnectionTypeDescriptor(), new GroupDatabaseConnectionTypeDescriptor(), new GroupIdentityConnectionTypeDescriptor(), new GroupDomainConnectionTypeDescriptor(), new GroupSoftwareConnectionTypeDescriptor()};
		}

		/// <summary>
		/// Marks groupMain as split, then fetches the data-source group record for each level not
		/// yet in groups. Each fetched record is added to result even if it is null, and its
		/// trimmed path is recorded so later calls skip that level.
		/// </summary>
		private static void SplitGroup(String groupMain, Hashtable splittedGroups, Hashtable groups, List<Connection> result)
		{
			String[] currentGroups = Connection.SplitGroup(groupMain);

			splittedGroups.Add(groupMain, groupMain);

			foreach (String currentGroup in currentGroups)
			{
				if (!groups.ContainsKey(TrimSlash(currentGroup)))
				{
					Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(currentGroup, false);

					result.Add(connection);
					groups.Add(TrimSlash(currentGroup), currentGroup);
				}
			}
        }

        /// <summary>
        /// Removes at most one trailing backslash: "A\B\" becomes "A\B". Null and empty input is
        /// returned as is.
        /// </summary>
        private static Object TrimSlash(String item)
		{
			if (String.IsNullOrEmpty(item)) { return item; }

			return item.EndsWith(@"\") ? item.Substring(0, item.Length - 1) : item;
		}
	}
}
