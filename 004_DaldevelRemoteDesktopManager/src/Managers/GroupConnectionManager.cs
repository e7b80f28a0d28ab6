/*
 * Builds sorted folder lists from connection entries, lists the entries under a folder, and moves
 * or copies entries and folders to another folder. Folders are backslash-separated paths held in
 * GroupMain and Group. The list builders scan the connections and expand each path through
 * SplitGroup into folder entries, using two hashtables so that no path or folder is handled twice,
 * then order the result with SortGroup. MoveConnections turns each selected folder into a stored
 * or newly created group entry and asks the user about name clashes and moves into a descendant.
 * Its local DoMove then rewrites paths recursively and collects the changed entries, which are
 * saved at the end. Entries come from the private vault engine or the data source engine,
 * depending on PrivateConnectionManager.IsCurrent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionManager
    {
        /// <summary>
        /// Returns the Group-type connections the user may add to, and appends includeConnection
        /// when none of them has its GroupMain. A null or empty array, or a null includeConnection,
        /// gives an empty array.
        /// </summary>
        public static Connection[] GetAvailableGroups(this Connection[] allConnections, Connection includeConnection)
        {
            if (ArrayUtils.IsNullOrEmpty(allConnections) || includeConnection == null)
                return new Connection[0];
            // Each CanAdd task is waited on synchronously through Result, one connection at a
            // time.
            var db = allConnections.Where(c => c.ConnectionType == ConnectionType.Group && SecurityManager.CanAdd(c).Result).ToArray();
            // The comparison ignores case, so a group "A\B" counts as a match for an
            // includeConnection whose GroupMain is "a\b", and includeConnection is then left out.
            if (db.All(g => string.Compare(g.GroupMain, includeConnection.GroupMain, StringComparison.OrdinalIgnoreCase) != 0))
            {
                db = db.Union(new[] {
                    includeConnection
                }).ToArray();
            }
            return db;
        }

        /// <summary>
        /// Collects the folder entries needed to show every folder path used by the given
        /// connections, sorted for display. A null array gives an empty list.
        /// </summary>
        public static List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            List<Connection> connectionList = new List<Connection>();

            if (connections == null)
            {
                return connectionList;
            }
            Hashtable groups = new Hashtable();

            foreach (Connection connection in connections)
            {
                if (!string.IsNullOrEmpty(connection.GroupMain))
                {
                    // A single trailing backslash is trimmed from the key, so "A\B\" and "A\B" are
                    // one folder. When several group entries share a path, only the first one is
                    // kept.
                    var groupTrimSlash = TrimSlash(connection.GroupMain);

                    if (connection.ConnectionType == ConnectionType.Group && !groups.ContainsKey(groupTrimSlash))
                    {
                        connectionList.Add(connection);
                        groups.Add(groupTrimSlash, connection.GroupMain);
                    }
                }

            }

            Hashtable splittedGroups = new Hashtable();

            foreach (Connection connection in connections)
            {
                // splittedGroups uses the untrimmed GroupMain, so each distinct path string is
                // expanded only once.
                if (!string.IsNullOrEmpty(connection.GroupMain) && (!splittedGroups.ContainsKey(connection.GroupMain)))
                {

                    // The two flags only gate credential entries. Session, group and data entry
                    // types are always expanded, and credential entries only when either flag is
                    // true.
                    if (ConnectionDefinitionManager.IsSessionType(connection, true) ||
                        ConnectionDefinitionManager.IsGroupType(connection, true) ||
                        ConnectionDefinitionManager.IsDataEntryType(connection, true) ||
                        (showCredentialGroupOnly | loadCredentialsInSessions) && ConnectionDefinitionManager.IsCredentialType(connection, true))
                    {
                        // SplitGroup adds to connectionList an entry for each segment of the path
                        // that the first pass did not already cover.
                        SplitGroup(connection.GroupMain, splittedGroups, groups, connectionList);
                    }
                }
            }

            DoSortGroup(connectionList);

            return connectionList;
        }

        /// <summary>
        /// Returns the entries whose GroupMain is currentGroup or lies under it, taken from the
        /// private vault cache or the current UI engine cache. Group entries are dropped when
        /// excludeGroup is true, and every entry must pass the filter.
        /// </summary>
        public static Connection[] GetConnectionListInGroup(string currentGroup, bool excludeGroup, string filter = "", bool isPrivateVault = false)
        {
            List<Connection> connections = new List<Connection>();

            var caseInsensitiveFilter = FilterManager.ToCaseInsensitiveFilter(filter);

            var currentGroupEnsureTraillingSlash = StringUtils.EnsureTraillingSlash(currentGroup);

            Connection[] allConnections;

            try
            {
                allConnections = isPrivateVault ? PrivateConnectionManager.Engine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
                for (int i = 0; i < allConnections.Length; i++)
                {
                    var con = allConnections[i];
                    if (con != null)
                    {
                        var gp = con.GroupMain;
                        // Entries with an empty GroupMain are skipped even when currentGroup is
                        // empty, so entries at the root are never returned.
                        if (!string.IsNullOrEmpty(gp) && !string.IsNullOrEmpty(con.NameFormatted))
                        {
                            if (!excludeGroup || con.ConnectionType != ConnectionType.Group)
                            {
                                // The trailing slash stops "A\B" from matching "A\BC", while still
                                // including every descendant. The root ("") holds every folder.
                                if (string.IsNullOrEmpty(currentGroup) || gp == currentGroup || gp.StartsWith(currentGroupEnsureTraillingSlash))
                                {
                                    if (FilterManager.IncludeFilter(con, caseInsensitiveFilter))
                                    {
                                        connections.Add(con);
                                    }
                                }
                            }
                        }
                    }
                }

                // The same variable now holds the matches that pass the filter instead of the
                // whole cache.
                allConnections = connections.ToArray();
            }
            catch (NullReferenceException ex)
            {
                // A NullReferenceException anywhere in the scan, such as an unset engine or cache,
                // is logged at debug level. Any matches collected so far are discarded and an
                // empty array is returned.
                LogManager.LogDebug(ex);
                allConnections = new Connection[] { };
            }


            return allConnections;
        }

        /// <summary>
        /// Builds the sorted folder entries for credential folders. It takes CredentialGroup
        /// entries with a path, plus any entry whose GroupDetails marks it as credential-only,
        /// whatever its type.
        /// </summary>
        public static List<Connection> GetCredentialGroupList(Connection[] connections)
        {
            List<Connection> connectionList = new List<Connection>();

            Hashtable splittedGroups = new Hashtable();

            // groups starts empty here, so every path segment is looked up in SplitGroup.
            Hashtable groups = new Hashtable();

            foreach (Connection connection in connections)
            {
                if ((!string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.CredentialGroup) || connection.GroupDetails.IsCredendialOnly)
                {
                    if (!splittedGroups.ContainsKey(connection.GroupMain))
                    {
                        SplitGroup(connection.GroupMain, splittedGroups, groups, connectionList);
                    }
                }
            }

            DoSortGroup(connectionList);

            return connectionList;
        }

        /// <summary>
        /// Builds the sorted folder entries for folders that hold SessionToolGroup entries, in the
        /// same way as the credential list.
        /// </summary>
        public static List<Connection> GetSessionToolGroupList(Connection[] connections)
        {
            List<Connection> connectionList = new List<Connection>();

            Hashtable splittedGroups = new Hashtable();

            Hashtable groups = new Hashtable();

            foreach (Connection connection in connections)
            {
                if (!string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.SessionToolGroup)
                {
                    if (!splittedGroups.ContainsKey(connection.GroupMain))
                    {
                        SplitGroup(connection.GroupMain, splittedGroups, groups, connectionList);
                    }
                }
            }

            DoSortGroup(connectionList);

            return connectionList;
        }

        /// <summary>
        /// Moves (or copies, when copy is true) the selected folders and entries into newGroup.
        /// groups holds the selected folder paths, and tagColumn is the tree column that holds each
        /// row's tag. The user may cancel at either warning before anything changes.
        /// </summary>
        public static void MoveConnections(BaseConnectionDataSource datasource, IConnectionSource source, string newGroup, Connection[] connections, string[] groups, int tagColumn, bool copy = false)
        {
            // Marks group entries that must not be saved: folders created here only to carry a
            // move, and folders merged into an existing folder of the same path.
            var virtualFolderTag = "{68F45605-9DE7-473B-80DE-EB263D0AC299}";

            // Selected folders that would land inside themselves. They are reported to the user
            // and left in place.
            List<string> groupsToMove = new List<string>();
            // Destination paths of the folders being moved, used for the name clash check.
            var groupsToMoveNames = new List<string>();

            // Top-level folders and entries handed to DoMove.
            List<Connection> objectsToMove = new List<Connection>();

            foreach (string group in groups)
            {
                // Never move a folder onto itself
                if (group == newGroup)
                    continue;
                // Skip subfolders if their parent folder is already in the move list
                if (objectsToMove.Any(x => group == x.Group || group.StartsWith(x.Group + "\\")))
                    continue;

                // True when newGroup is a descendant of this folder, for example moving "A\B" into
                // "A\B\C".
                if (DetectUnmovable(newGroup, group))
                   groupsToMove.Add(group);
                else
                {
                    // Reuses the stored group entry for the path when there is one. Otherwise a
                    // transient entry with only a name is built and tagged with the marker so it
                    // is never saved.
                    var virtualFolder = PrivateConnectionManager.IsCurrent
                       ? EngineCurrencyManager.PrivateVaultEngine.FindConnectionGroup(group, true)
                       : EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(group, true);

                    if (virtualFolder == null)
                    {
                        virtualFolder = ConnectionManager.CreateGroupConnection(group);
                        virtualFolder.Name = group.Split('\\').Last();
                        virtualFolder.Tag = virtualFolderTag;
                    }
                    objectsToMove.Add(virtualFolder);
                    // For newGroup "" and a folder named "B" this gives "\B", which the trim turns
                    // into "B".
                    groupsToMoveNames.Add((newGroup + "\\" + virtualFolder.Name).Trim('\\'));
                }
            }

            // Looks for an existing direct subfolder of newGroup that has a moving folder's target
            // path but is not itself selected. The Yes/No question is asked only when such a clash
            // exists, and any answer but Yes stops the move.
            if (GetConnectionListInGroup(newGroup, false)
                .Where(x => x.ConnectionType == ConnectionType.Group && x.ParentGroupName == newGroup)
                .Any(x => groupsToMoveNames.Contains(x.Group) && !groups.Contains(x.Group)) && UIService.ShowYesNoWarningMessage(MsgResources.AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            // Only entries whose Group exactly equals a selected folder path are left out here.
            // Entries inside a selected folder travel with it through the recursion in DoMove.
            foreach (Connection connection in connections)
            {
                if (!groups.Contains(connection.Group))
                {
                    objectsToMove.Add(connection);
                }
            }

            // OK continues the move without the folders in groupsToMove, and Cancel stops it with
            // nothing changed.
            if (groupsToMove.Any())
            {
                if (UIService.ShowOKCancelWarningMessage(MsgResources.YouCannotMoveAParentFolderToItsChildFolder) == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
            }

            var connectionsToSave = new List<Connection>();
            // DoMove fills connectionsToSave through the closure. Nothing is written to the data
            // source until the saves below, apart from deletes during merges.
            DoMove(newGroup, objectsToMove.ToArray());

            // Save modified connection by starting at the end of the array as it is ordered by depth (root to leaf)
            // This optimizes the saving speed by updating the leaf first and for instance updating the folder icon
            // avoiding save its whole sub tree.
            connectionsToSave.Reverse();
            connectionsToSave.ForEach(x => ConnectionManager.SaveConnection(datasource, x));

            // Rewrites the path of each entry so that it sits in group. A non-null oldGroup is the
            // path the entries held before their parent folder was renamed by the recursion.
            void DoMove(string group, Connection[] entries, string oldGroup = null)
            {
                foreach (var item in entries)
                {
                    if (item == null)
                        continue;

                    Connection clone;

                    if (item.ConnectionType == ConnectionType.Group)
                    {
                        // For group "X" and a folder named "B" this gives "X\B". For the root ""
                        // it gives "B".
                        var itemGroup = (group + "\\" + item.Name).Trim('\\');

                        clone = copy ? item.Clone(false, true) : item;

                        // The contents are read while the folder still has its old Group. When not
                        // copying, clone is the cached item itself, so renaming it first would
                        // change which entries match. The result holds direct subfolders and the
                        // non-group entries stored in the folder.
                        var virtualFolder = GroupConnectionManager.GetConnectionListInGroup(item.Group, false, string.Empty, PrivateConnectionManager.IsCurrent)
                        .Where(x => x.ConnectionType == ConnectionType.Group && x.ParentGroupName == item.Group || (x.ConnectionType != ConnectionType.Group && x.GroupMain == item.Group && x != item)).ToArray();

                        var oldItemGroup = clone.GroupMain;

                        clone.Group = itemGroup;
                        clone.ResetGroupMain(itemGroup);

                        // Children are moved into the folder's new path, with the old path passed
                        // so that entries replace that membership.
                        DoMove(clone.GroupMain, virtualFolder.ToArray(), oldItemGroup);

                        // If another group with a different ID already has this path, the clone is
                        // deleted and marked, which merges its contents into the existing folder.
                        // The ID check leaves out the cached item itself, whose Group was already
                        // changed when not copying.
                        if (GroupConnectionManager.GetConnectionListInGroup(group, false, string.Empty, PrivateConnectionManager.IsCurrent)
                        .Any(x => x.ConnectionType == ConnectionType.Group && x.Group == clone.Group && x.ID != clone.ID) && item.Tag != virtualFolderTag)
                        {
                            ConnectionManager.DeleteConnection(datasource, clone);
                            clone.Tag = virtualFolderTag;
                        }
                    }
                    else
                    {
                        // Entries no longer found by ID in the current engine are skipped.
                        clone = DetermineClone(item);

                        if (clone == null)
                        {
                            continue;
                        }

                        // When no parent path is passed down, the old parents come from the rows
                        // selected in the source tree. A source that is not a tree gives null, and
                        // no membership is changed.
                        string[] itemOldGroups = oldGroup != null ? oldGroup.ToSingleArray() : DetermineOldGroups(item, group);

                        // Group may list several folders separated by ";". Only the first one that
                        // matches an old parent is replaced.
                        var groupNames = clone.Group.Split(';');
                        for (int i = 0; i < groupNames.Length; i++)
                        {
                            // For Group "A;B", old parent "A" and destination "C", the result is
                            // "C;B". If "A" was GroupMain, GroupMain becomes "C" too.
                            if (itemOldGroups != null && itemOldGroups.Contains(groupNames[i]))
                            {
                                if (clone.GroupMain == groupNames[i])
                                {
                                    clone.ResetGroupMain(group);
                                }
                                groupNames[i] = group;
                                break;
                            }
                        }

                        clone.Name = copy ? ConnectionManager.FormatCopyName(item.Name, item.ConnectionType, group) : item.Name;
                        // Distinct drops a membership that is now repeated. Moving "A;B" from "A"
                        // to "B" gives "B".
                        clone.Group = string.Join(";", groupNames.Distinct());
                    }

                    // Marked folders are left out of the save list. A folder's clone is queued
                    // after its contents, because it is added only once the recursive call
                    // returns.
                    if (clone.Tag != virtualFolderTag)
                        connectionsToSave.Add(clone);
                }
            }

            // Finds the parent folders the entry was selected under in the source tree. It keeps
            // only the selected rows whose tag is this entry (by ID) and whose parent row is not
            // the destination folder.
            string[] DetermineOldGroups(Connection connection, string parent)
            {
                // Identify old parent prior to selecting new destination
                if (source is TreeView sourceTv)
                {
                    var preparedModel = sourceTv.GetModelFilter();

                    return sourceTv.Selection.GetSelectedRows(out _)
                        .Where(x => (GetTagValue(x, preparedModel) as Connection)?.ID == connection.ID // Get groups matching his ID
                        && (GetParentTagValue(x, preparedModel) as StringTag)?.Value != parent) // Restrict those groups to the first parents
                        .Select(x => (GetParentTagValue(x, preparedModel) as IntTag)?.Value == 0 ? string.Empty : (GetParentTagValue(x, preparedModel) as StringTag)?.Value)
                        .ToArray();
                }

                return null;
            }

            // Reads the tag column of the row at path, or returns null when the path does not
            // resolve in the filtered model.
            object GetTagValue(TreePath path, TreeModelFilter model)
            {
                if (model.GetIterFromString(out TreeIter iter, path?.ToString()))
                {
                    return model.GetValue(iter, tagColumn);
                }

                return null;
            }

            // Returns the tag of the row's parent, or null for a top-level row.
            object GetParentTagValue(TreePath path, TreeModelFilter model)
            {
                if (model.GetIterFromString(out TreeIter iter, path.ToString()) && model.IterParent(out TreeIter parentIter, iter))
                {
                    return GetTagValue(model.GetPath(parentIter), model);
                }

                return null;
            }

            // Takes the entry again by ID from the engine in use. When copying it returns a clone,
            // so the stored entry stays as it is.
            Connection DetermineClone(Connection item)
            {
                Connection clone;

                if (PrivateConnectionManager.IsCurrent)
                {
                    clone = copy ? EngineCurrencyManager.PrivateVaultEngine.FindConnection(item.ID)?.Clone(false, true) : EngineCurrencyManager.PrivateVaultEngine.FindConnection(item.ID);
                }
                else
                {
                    clone = copy ? EngineCurrencyManager.DataSourceEngine.FindConnection(item.ID)?.Clone(false, true) : EngineCurrencyManager.DataSourceEngine.FindConnection(item.ID);
                }

                return clone;
            }

            // Compares paths segment by segment, ignoring case only as far as ordinal equality
            // does not. "A\B" into "A\B\C" gives true, into "A" gives false, and paths of equal
            // depth give false.
            bool DetectUnmovable(string destination, string movedFolder)
            {
                var normalDestinationFolders = destination.Split('\\');
                var normalMovedFolders = movedFolder.Split('\\');
                if (normalDestinationFolders.Length <= normalMovedFolders.Length)
                    return false;

                for (int i = 0; i < normalMovedFolders.Length; i++)
                {
                    // The destination is a child of the moved folder
                    if (normalDestinationFolders[i] != normalMovedFolders[i])
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Any exception from the comparer is swallowed, and the list is left in whatever order
        /// Sort reached.
        /// </summary>
        private static void DoSortGroup(List<Connection> groupArray)
        {
            try
            {
                groupArray.Sort(SortGroup);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Orders null entries first, then Group entries before others. It then orders by parent
        /// path, with an ancestor before its descendants, then by SortPriority for two groups, and
        /// finally by full path.
        /// </summary>
        private static int SortGroup(Connection connectionA, Connection connectionB)
        {
            if (connectionA == null && connectionB == null)
            {
                return 0;
            }

            if (connectionA == null)
            {
                return -1;
            }
            if (connectionB == null)
            {
                return 1;
            }

            //priority on VirtualGroup
            if (connectionA.ConnectionType == ConnectionType.Group && connectionB.ConnectionType != ConnectionType.Group)
            {
                return -1;
            }
            if (connectionB.ConnectionType == ConnectionType.Group && connectionA.ConnectionType != ConnectionType.Group)
            {
                return 1;
            }

            //first we sort on the parent group is, this was add to allow child tree to appear near the parents
            string gropuAParent = connectionA.ParentGroupName;
            string groupBParent = connectionB.ParentGroupName;
            if (gropuAParent != groupBParent)
            {
                //if connectionB is connectionA parent
                if (gropuAParent.StartsWith(connectionB.GroupMain.NullToEmpty()))
                {
                    return 1;
                }
                if (groupBParent.StartsWith(connectionA.GroupMain.NullToEmpty()))
                {
                    return -1;
                }

                return SortString(gropuAParent, groupBParent);
            }

            // Between two groups with the same parent, the one with the higher SortPriority comes
            // first. Equal priorities fall through to the path comparison.
            if (connectionA.ConnectionType == ConnectionType.Group && connectionB.ConnectionType == ConnectionType.Group)
            {
                var priorityA = connectionA.SortPriority;
                var priorityB = connectionB.SortPriority;

                if (connectionA.ConnectionType != ConnectionType.Group)
                    priorityA = 0;
                if (connectionB.ConnectionType != ConnectionType.Group)
                    priorityB = 0;

                if (priorityA > priorityB)
                    return -1;
                else if (priorityA < priorityB)
                    return 1;
            }

            // If the parents were the same we sort the rest based on the current full group which is included in the parent group
            return SortString(connectionA.GroupMain, connectionB.GroupMain);
        }

        /// <summary>
        /// Null or empty paths sort first. Otherwise the paths are compared ordinally when
        /// UseDefaultSort is set, and with AlphaNumericComparator when it is not.
        /// </summary>
        private static int SortString(string groupA, string groupB)
        {
            if (string.IsNullOrEmpty(groupA) && string.IsNullOrEmpty(groupB))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(groupA))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(groupB))
            {
                return 1;
            }
            if (OptionManager.Options.UseDefaultSort)
            {
                return string.Compare(groupA.NullToEmpty(), groupB.NullToEmpty(), StringComparison.Ordinal);
            }
            return AlphaNumericComparator.Compare(groupA.NullToEmpty(), groupB.NullToEmpty());
        }

        /// <summary>
        /// Records groupMain as expanded and appends to result a group entry for each name from
        /// Connection.SplitGroup that groups does not yet hold. groups is updated so later calls do
        /// not add that name again.
        /// </summary>
        private static void SplitGroup(string groupMain, Hashtable splittedGroups, Hashtable groups, List<Connection> result)
        {
            string[] groupNames = Connection.SplitGroup(groupMain);

            // Hashtable.Add throws on a duplicate key, so callers check splittedGroups before
            // calling.
            splittedGroups.Add(groupMain, groupMain);

            foreach (string gr in groupNames)
            {
                if (!groups.ContainsKey(gr))
                {
                    // A path segment with no group entry of its own gets a virtual group.
                    Connection grp = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(gr, false);
                    // The lookup always uses DataSourceEngine, even when the private vault is
                    // current, and whatever it returns is appended.
                    result.Add(grp);
                    groups.Add(gr, gr);
                }
            }
        }

        /// <summary>
        /// Removes at most one trailing backslash: "A\B\" becomes "A\B". Null or empty input is
        /// returned as it is.
        /// </summary>
        private static string TrimSlash(string item)
        {
            if (string.IsNullOrEmpty(item))
                return item;
            if (item.EndsWith("\\"))
            {
                return item.Substring(0, item.Length - 1);
            }
            return item;
        }

        /// <summary>
        /// Returns the tree's model as a TreeModelFilter after refiltering it, so that the selected
        /// paths resolve against the rows now shown. Returns null when the model is not a filter.
        /// </summary>
        internal static TreeModelFilter GetModelFilter(this TreeView tv)
        {
            var model = tv.Model as TreeModelFilter;
            model?.Refilter();
            return model;
        }
    }
}
