/*
 * Shows connection entries in a GTK tree whose rows live in a TreeStore wrapped by a
 * TreeModelFilter, with a boolean column deciding which rows the filter lets through.
 * LoadConnectionList clears the store and adds either one status row or the root rows. It then
 * builds group nodes from backslash-separated group paths, appends each entry under its group,
 * restores the saved expansion and selection, and recomputes visibility through ApplyFilter. The
 * tag column tells a row's kind: a Connection for entries, a StringTag holding the full group path
 * for groups, and an IntTag for roots. The selection properties and event handlers all read that
 * tag. The groupNodes cache holds store iters and is emptied whenever the store is cleared, so it
 * must never outlive a reload.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using Managers = Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Controls
{
    /// <summary>
    /// Besides the GTK view, the class serves as the connection source for the main form: selection
    /// queries, selection by entry, expand and collapse, rename, drag-and-drop moves, and
    /// connected-state icons. Reads go through Model, the filter, with filter iters. Writes go
    /// through ConnectionStore with store iters, so any iter taken from the filter must be
    /// converted with ConvertIterToChildIter before it is written.
    /// </summary>
    public class ConnectionTreeView : TreeView, ITreeConnectionSource
    {
        #region Variables
        /// <summary>
        /// Column indexes into the TreeStore built in the constructor, in the order of its types:
        /// Pixbuf image, string display text, GLib.Value tag, bool visible flag read by the filter,
        /// and bool editable flag bound to the text cell.
        /// </summary>
        private const int CONN_TREE_COLUMN_IMAGE = 0;
        private const int CONN_TREE_COLUMN_NAME = 1;
        private const int CONN_TREE_COLUMN_VALUE = 2;
        private const int CONN_TREE_COLUMN_VISIBLE = 3;
        private const int CONN_TREE_COLUMN_EDITABLE = 4;

        /// <summary>
        /// The tag column is the same column as CONN_TREE_COLUMN_VALUE (2).
        /// </summary>
        public const int CONN_TREE_COLUMN_TAG = 2;
        /// <summary>
        /// Values wrapped in an IntTag and stored in the tag column of the three root rows, so
        /// handlers can tell a root row from a group (StringTag) or an entry (Connection).
        /// </summary>
        public const int SESSION_ROOT_TAG = 0;
        public const int CREDENTIAL_ROOT_TAG = 1;
        public const int TOOL_ROOT_TAG = 2;

        /// <summary>
        /// Captured by BeginRename and read when the inline editor finishes in OnEditingDone. For a
        /// group row it is the group's Connection, and after a group rename it is replaced by the
        /// group found under its new path.
        /// </summary>
        private Connection connectionToRename;

        /// <summary>
        /// Set by the key handler on the inline editor and consumed by OnEditingDone, which treats
        /// the edit as cancelled and then resets it.
        /// </summary>
        private bool escapePressed;
        public ConnectionViewMode Mode { get; set; }
        private bool isRenaming;

        /// <summary>
        /// False until the first LoadConnectionList finishes, so the first load does not save tree
        /// state over whatever state was stored before.
        /// </summary>
        private bool firstLoadDone;
        /// <summary>
        /// Cache of group nodes, keyed by full group path and grouped by a parent store iter.
        /// GetGroupsDictionary keys on the parent of the node passed in, or on the node itself when
        /// it has no parent. For example, "A" and "A\B" both land in the dictionary of the sessions
        /// root, while "A\B\C" lands in the dictionary of the "A" node.
        /// </summary>
        private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();
        private GroupInfoEntity[] groupInfos;

        /// <summary>
        /// Makes EnableDragDrop idempotent so the drag handlers are attached only once.
        /// </summary>
        private bool canDragDrop;
        /// <summary>
        /// Decided in OnDragBegin from the selection and the drag-and-drop policies. OnDragDrop
        /// ignores the drop while it is true.
        /// </summary>
        private bool dragCancelled;

        /// <summary>
        /// True while a plain left press on an already selected row of a multi-selection is
        /// pending. During that time the selection function refuses all changes, and the matching
        /// release (or a drag start) lifts the block.
        /// </summary>
        private bool isClickWaiting;
        /// <summary>
        /// Starts true so the very first default-mode RefreshView loads the tree even if
        /// RefreshConnections reports no change. OnEditingDone sets it before its refresh and
        /// always clears it afterwards.
        /// </summary>
        private bool forceRefreshConnectionView = true;
        //Prevent double activation when activation with Space
        private bool reachActivateHandler;

        #endregion Variables

        /// <summary>
        /// Substring used by Include only when UseOptionFilter is false. It is then the filter, and
        /// the global filter options are ignored.
        /// </summary>
        public string CustomFilterString { get; set; } = string.Empty;
        public bool UseOptionFilter { get; set; } = true;

        /// <summary>
        /// Built from a native handle, so column 0 and its cell renderers must already exist. The
        /// code relies on Cells[1] being the text renderer, whose "editable" attribute is bound to
        /// the editable column so that only rows BeginRename flags can be edited in place.
        /// </summary>
        public ConnectionTreeView(IntPtr raw) : base(raw)
        {
            // A null virtual root makes the filter expose the whole store. Visibility is then
            // driven only by the visible column configured below.
            TreeModelFilter filter = new TreeModelFilter(new TreeStore(typeof(Pixbuf), typeof(string), typeof(GLib.Value), typeof(bool), typeof(bool)), null);
            Model = filter;

            ButtonPressEvent += OnButtonPressed;
            ButtonReleaseEvent += OnButtonReleased;
            KeyReleaseEvent += OnKeyReleased;
            RowActivated += OnRowActivated;
            Selection.Changed += OnTreeSelectionChanged;
            // The keyboard context-menu signal raises the same right-click callback that a mouse
            // button 3 release raises.
            PopupMenu += (o, args) =>
            {
                OnRightClick?.Invoke(this);
            };

			// Renaming is started programmatically on this column by BeginRename, which activates
			// the same Cells[1] renderer.
			var column = GetColumn(0);

            column.Cells[1].EditingStarted += OnEditStarted;
            column.AddAttribute(column.Cells[1], "editable", CONN_TREE_COLUMN_EDITABLE);

            ConnectionTreeStateHelper = new ConnectionTreeStateHelper(this);

            // Rows whose visible flag is false are hidden by the filter. ApplyFilter rewrites that
            // flag in the store and then calls Refilter.
            if (Model is TreeModelFilter treeModelFilter)
            {
                treeModelFilter.VisibleColumn = CONN_TREE_COLUMN_VISIBLE;
            }
        }

        /// <summary>
        /// First element of CurrentConnections. A selected group therefore yields its first visible
        /// descendant entry, and null comes back when nothing resolves to an entry.
        /// </summary>
        public Connection CurrentConnection
        {
            get
            {
                Connection[] entries = CurrentConnections;
                return entries.Length == 0 ? null : entries[0];
            }
        }

        /// <summary>
        /// Can contain null CustomFolderManager
        /// </summary>
        public CustomFolderManager CustomFolderManager { get; set; }

        /// <summary>
        /// Resolves the selection to entries. A row whose tag is not a Connection (group, root or
        /// status row) is replaced by all entries below it that the filter currently shows,
        /// gathered by GetGroupConnections without group connections. Entries from later group rows
        /// are skipped when already present.
        /// </summary>
        public Connection[] CurrentConnections
        {
            get
            {
                var results = new List<Connection>();

                var selectedRows = Selection.GetSelectedRows();
                if (selectedRows.IsEmpty())
                {
                    return new Connection[0];
                }

                foreach (TreePath entry in selectedRows)
                {
                    if (Model.GetIter(out TreeIter node, entry))
                    {
                        // GetValue and GetGroupConnections run against Model, the filter, so rows
                        // hidden by the current filter are never collected.
                        Connection selectedConnection = Model.GetValue(node, CONN_TREE_COLUMN_TAG) as Connection;
                        if (selectedConnection == null)
                        {
                            // Get sub connections
                            Connection[] conns = GetGroupConnections(Model, node, false);
                            if (results.Count == 0)
                            {
                                results.AddRange(conns);
                            }
                            else
                            {
                                foreach (Connection conn in conns)
                                {
                                    if (!results.Exists(c => c == conn))
                                    {
                                        results.Add(conn);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Group-type Connections outside custom folder mode are dropped here,
                            // because their contents are only reachable through the StringTag
                            // group rows.
                            if (IsCustomFolderMode || selectedConnection.ConnectionType != ConnectionType.Group)
                            {
                                results.Add(selectedConnection);
                            }
                        }
                    }
                }

                return results.ToArray();
            }
        }

        /// <summary>
        /// Custom folders are refused while favorites honour an active text filter, or when legacy
        /// favorites are on. Otherwise they are allowed.
        /// </summary>
        public bool UseCustomFolders
        {
            get
            {
                if ((OptionManager.Options.FavoriteApplyFilter && !string.IsNullOrEmpty(FilterManager.Filter)) || OptionManager.Options.UseLegacyFavorites)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Like CurrentConnections, but each selected group row first contributes its own group
        /// Connection, real or virtual, followed by its nested groups and entries. Directly
        /// selected rows are added only once.
        /// </summary>
        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                var results = new List<Connection>();

                var selectedRows = Selection.GetSelectedRows();
                if (selectedRows.IsEmpty())
                {
                    return new Connection[0];
                }

                foreach (TreePath entry in selectedRows)
                {

                    if (Model.GetIter(out TreeIter node, entry))
                    {
                        var val = Model.GetValue(node, CONN_TREE_COLUMN_TAG);
                        Connection selectedEntry = val as Connection;
                        if (selectedEntry == null)
                        {
                            // Get sub connections
                            Connection[] conns = GetGroupConnections(Model, node, true);
                            if (results.Count == 0)
                            {
                                results.AddRange(conns);
                            }
                            else
                            {
                                foreach (Connection conn in conns)
                                {
                                    if (!results.Exists(c => c == conn))
                                    {
                                        results.Add(conn);
                                    }
                                }
                            }
                        }
                        else if (!results.Exists(c => c == selectedEntry))
                        {
                            results.Add(selectedEntry);
                        }
                    }
                }

                return results.ToArray();
            }
        }

        /// <summary>
        /// Reads CurrentConnectionsWithGroups twice, and each read walks the selection again. When
        /// the first selected row is a group, the result is that group's Connection.
        /// </summary>
        public Connection CurrentConnectionWithGroup
        {
            get
            {
                if (CurrentConnectionsWithGroups.Length == 0) return null;
                return CurrentConnectionsWithGroups[0];
            }
        }

        /// <summary>
        /// Uses the group-aware selection only when this tree is the main form's source and group
        /// details are shown. Otherwise it falls back to the first plain entry.
        /// </summary>
        public Connection CurrentFocusedConnection
        {
            get
            {
                if (CurrentConnectionsWithGroups.IsNullOrEmpty()) return null;
                if (Kernel.UIService.FrmMain.TreeSource == this && Kernel.UIService.IsShowGroupDetails)
                {
                    return CurrentConnectionsWithGroups[0];
                }
                return CurrentConnection;
            }
        }

        /// <summary>
        /// Returns the empty string when the first top-level row is selected, and the full
        /// StringTag path when the first selected row is a group. Otherwise it returns the selected
        /// entry's GroupMain, which is null when nothing is selected.
        /// </summary>
        public string CurrentGroup
        {
            get
            {
                if (IsConnectionRootSelected)
                {
                    return string.Empty;
                }
                if (IsGroupSelected)
                {
                    var selectedRows = Selection.GetSelectedRows();
                    if (selectedRows.IsEmpty())
                    {
                        return null;
                    }

                    if (Model.GetIter(out TreeIter node, selectedRows[0]))
                    {
                        return (Model.GetValue(node, CONN_TREE_COLUMN_TAG) as StringTag)?.Value;
                    }
                }
                return CurrentConnection?.GroupMain;
            }
        }

        /// <summary>
        /// Null unless a group row is selected. An empty name, or a name no real group matches,
        /// produces a virtual group Connection from the private vault service or the current UI
        /// engine, chosen by the global view mode.
        /// </summary>
        public Connection CurrentGroupConnection
        {
            get
            {
                if (!IsGroupSelected)
                {
                    return null;
                }

                var groupName = CurrentGroup;
                if (string.IsNullOrEmpty(groupName))
                {
                    return Kernel.UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.PrivateVault
                            ? Kernel.ConnectionService.CreateVirtualGroupConnection(groupName)
                            : Managers.EngineCurrencyManager.CurrentUIEngine.GetVirtualGroupConnection(groupName);
                }

                var group = FindConnectionGroup(groupName);
                if (group != null)
                {
                    return group;
                }

                return Kernel.UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.PrivateVault
                                ? Kernel.ConnectionService.CreateVirtualGroupConnection(groupName)
                                : Managers.EngineCurrencyManager.CurrentUIEngine.GetVirtualGroupConnection(groupName);
            }
        }

        /// <summary>
        /// Maps each selected row to a Connection. Entries are taken directly, and group rows are
        /// looked up by path in the current UI engine with allowNull false. Root rows (IntTag) and
        /// custom-folder rows are left out. BeginRename and drag-and-drop work on this list.
        /// </summary>
        public Connection[] CurrentSelection
        {
            get
            {
                var results = new List<Connection>();

                var selectedRows = Selection.GetSelectedRows();
                if (selectedRows.IsEmpty())
                {
                    return new Connection[0];
                }

                foreach (TreePath entry in selectedRows)
                {
                    if (Model.GetIter(out TreeIter node, entry))
                    {
                        var val = Model.GetValue(node, CONN_TREE_COLUMN_TAG);
                        Connection selectedEntry = val as Connection;
                        if (selectedEntry == null)
                        {
                            // check if it's a group
                            string groupName = (val as StringTag)?.Value;

                            if (!string.IsNullOrEmpty(groupName))
                            {
                                selectedEntry = Managers.EngineCurrencyManager.CurrentUIEngine.FindConnectionGroup(groupName, false);
                                results.Add(selectedEntry);
                            }
                        }
                        else if (!results.Exists(c => c == selectedEntry))
                        {
                            results.Add(selectedEntry);
                        }
                    }
                }

                return results.ToArray();
            }
        }

        /// <summary>
        /// Only the first selected row counts, and only the first top-level row of the filter
        /// counts as the root. A selected credentials or tools root does not count.
        /// </summary>
        public bool IsConnectionRootSelected
        {
            get
            {
                var selectedRows = Selection.GetSelectedRows();

                if (selectedRows.IsEmpty()) return false;
                if (Model.GetIter(out TreeIter node, selectedRows[0]))
                {
                    return node.Equals(FirstVisibleItem);
                }
                return false;
            }
        }

        public bool IsCustomFolderMode => CustomFolderManager != null;

        /// <summary>
        /// Favorites-only filtering comes solely from the global options. It is never in effect
        /// when the tree uses its own CustomFilterString.
        /// </summary>
        public bool IsFavorites
        {
            get
            {
                if (!UseOptionFilter)
                    return false;
                return OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter;
            }
        }

        /// <summary>
        /// With UseOptionFilter off, only CustomFilterString matters. Otherwise the tree counts as
        /// filtered when favorites-only is on or a global filter text is set.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                if (!UseOptionFilter)
                    return !string.IsNullOrEmpty(CustomFilterString);
                if (IsFavorites)
                    return true;
                return !string.IsNullOrEmpty(FilterManager.Filter);
            }
        }

        /// <summary>
        /// Only the first selected row is tested, and any StringTag counts. That includes the
        /// single status row that AddNode creates when the tree cannot load, because its StringTag
        /// is never replaced.
        /// </summary>
        public bool IsGroupSelected
        {
            get
            {
                if (ViewMode == ConnectionViewMode.Favorite)
                {
                    return false;
                }
                var selectedRows = Selection.GetSelectedRows();
                if (selectedRows.IsEmpty())
                {
                    return false;
                }

                return Model.GetIter(out TreeIter node, selectedRows[0]) && Model.GetValue(node, CONN_TREE_COLUMN_TAG) is StringTag;
            }
        }

        public ConnectionRootType RootType { get; }

        public bool ShowCredentialGroupOnly { get; set; }

        public bool ShowSessionGroupOnly { get; set; }

        public bool ShowSessionToolGroupOnly { get; set; }

        public Action<IConnectionSource> OnDoubleClick { get; set; }

        public Action<IConnectionSource> OnRightClick { get; set; }

        public Action<IConnectionSource> OnSelectionChange { get; set; }

        public bool IgnoreSubConnection { get; set; }

        public ConnectionViewMode ViewMode { get; set; }

        /// <summary>
        /// Credentials sit under the sessions root when the data source merges them, unless this
        /// tree is dedicated to credentials.
        /// </summary>
        protected bool LoadCredentialsInSessions => DataSourceManager.MergeCredentials && !ShowCredentialGroupOnly;

        /// <summary>
        /// Underlying store that every write goes to. Iters taken from Model belong to the filter
        /// and must be converted before use here.
        /// </summary>
        private TreeStore ConnectionStore => (Model as TreeModelFilter)?.ChildModel as TreeStore;

        private TreeModelFilter ConnectionModelFilter => Model as TreeModelFilter;

        private ConnectionTreeStateHelper ConnectionTreeStateHelper { get; }


        /// <summary>
        /// Root iters are store iters written by LoadConnectionList or InsertRoot. They become
        /// stale on the next ClearConnectionTree.
        /// </summary>
        private TreeIter SessionsRoot { get; set; }

        private TreeIter CredentialsRoot { get; set; }

        private TreeIter SessionToolsRoot { get; set; }

        /// <summary>
        /// First top-level row in filter coordinates, or TreeIter.Zero when the filter shows
        /// nothing. ExpandRoot, root selection and root detection all use it.
        /// </summary>
        private TreeIter FirstVisibleItem
        {
            get
            {
                if (!ConnectionModelFilter.GetIterFirst(out TreeIter child))
                {
                    return TreeIter.Zero;
                }
                return child;
            }
        }

        /// <summary>
        /// Read from the global keymap at call time rather than from the event, so it reflects the
        /// current modifier state.
        /// </summary>
        private bool ShiftPressed => (Keymap.Default.ModifierState & (uint)ModifierType.ShiftMask) != 0;

        #region Public functions

        /// <summary>
        /// Recomputes every row's visible flag in the store, not in the filter, so rows hidden by
        /// an earlier pass can come back. It then refilters, expands and repairs the selection. The
        /// previous selection is captured first, because Refilter can drop selected rows.
        /// </summary>
        public void ApplyFilter(string filterText)
        {
            TreeStore store = ConnectionStore;
            Connection firstConnectionFound = null;

            Connection[] selections = CurrentSelection;
            List<Connection> visibleConnections = new List<Connection>();
            if (string.IsNullOrEmpty(filterText))
            {
                // With no text, each row's flag is simply Include of its entry or resolved group.
                // firstConnectionFound stays null, so when nothing is left selected the code
                // reaches the final ExpandRoot branch and selects the root.
                store?.Foreach((model, path, iter) =>
                {
                    object tag = model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    // Root rows carry an IntTag, so their StringTag value is null and they resolve
                    // through FindConnectionGroup with a null name. Whatever that lookup returns
                    // is then judged by Include.
                    Connection conn = tag as Connection ?? FindConnectionGroup((tag as StringTag)?.Value, false);
                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, Include(conn));
                    visibleConnections.Add(conn);
                    return false;
                });
            }
            else
            {
                store?.Foreach((model, path, iter) =>
                {
                    object tag = model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    Connection conn = tag as Connection ?? FindConnectionGroup((tag as StringTag)?.Value, false);
                    bool doInclude;

                    // Sub-connections under an entry are hidden while a text filter is active,
                    // unless the options allow sub-connections to match.
                    if (conn != null && conn.IsChild && !OptionManager.Options.IncludeSubConnectionsInFilter)
                    {
                        doInclude = false;
                    }
                    else
                    {
                        doInclude = Include(conn);
                    }

                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, doInclude);

                    if (doInclude)
                    {
                        if (firstConnectionFound == null)
                        {
                            firstConnectionFound = conn;
                        }

                        visibleConnections.Add(conn);

                        // Store.Foreach visits parents before children, so an ancestor hidden by
                        // its own test is switched back on here when a descendant matches. For
                        // example, if entry "web1" in group "A\B" matches, rows "A\B", "A" and the
                        // sessions root all become visible.
                        while (model.IterParent(out TreeIter parent, iter))
                        {
                            model.SetValue(parent, CONN_TREE_COLUMN_VISIBLE, true);
                            iter = parent;
                        }
                    }
                    return false;
                });
            }

            // The sessions root is always shown and relabelled, so the tree is never blank and its
            // text gains or loses the filtered suffix from GetRootText.
            ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_VISIBLE, true);
            ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_NAME, GetRootText());
            (Model as TreeModelFilter)?.Refilter();

            // A filtered tree is fully expanded so every match is on screen. An unfiltered one
            // only opens the root, without changing the selection.
            if (IsFiltered)
            {
                ExpandAll();
            }
            else
            {
                ExpandRoot(false);
            }

            // Only previously selected connections that survived the filter are reselected.
            // Contains uses the Connection's equality, so the same instances must be found again.
            List<Connection> selectionVisible = new List<Connection>();
            foreach (Connection selection in selections)
            {
                if (visibleConnections.Contains(selection))
                {
                    selectionVisible.Add(selection);
                }
            }

            if (!selectionVisible.IsEmpty())
            {
                SelectConnections(selectionVisible.ToArray(), true);
            }

            // Fallback order when nothing is selected: the first row when no connection was
            // collected, otherwise the first matching connection, otherwise the expanded and
            // selected root.
            if (Selection.CountSelectedRows() < 1)
            {
                if (visibleConnections.IsEmpty())
                {
                    Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                }
                else if (firstConnectionFound != null)
                {
                    SelectConnection(firstConnectionFound);
                }
                else
                {
                    ExpandRoot();
                }
            }
        }

        /// <summary>
        /// Alignments of 0,0 bring the first selected row to the top of the visible area. Nothing
        /// happens when there is no selection.
        /// </summary>
        public void ScrollToSelectedConnection()
        {
            var selectedRows = Selection.GetSelectedRows();
            if (selectedRows.Length == 0)
            {
                return;
            }

            ScrollToCell(selectedRows[0], null, true, 0.0f, 0.0f);
        }

        /// <summary>
        /// Starts in-place editing of the first CurrentSelection item after both security checks
        /// pass. The row gets the editable flag in the store, and its text cell is then activated,
        /// which raises EditingStarted and attaches the editor handlers in OnEditStarted.
        /// </summary>
        public void BeginRename()
        {
            if (isRenaming)
            {
                return;
            }

            connectionToRename = CurrentSelection.FirstOrDefault();

            if (connectionToRename == null)
            {
                return;
            }

            if (!SecurityManager.EnableEdit(connectionToRename))
            {
                return;
            }

            CanSaveResult canSaveResult = Managers.SecurityManager.CanEdit(connectionToRename);

            if (!canSaveResult.Result)
            {
                Kernel.UIService.ShowAccessDenied(canSaveResult);
                return;
            }

            // The editable flag must be written through the store iter, since the filter exposes
            // read-only iters. OnEditingDone clears it again when the rename does not succeed.
            TreePath selectedItem = Selection.GetSelectedRows()[0];
            ConnectionModelFilter.GetIter(out TreeIter child, selectedItem);
            var column = GetColumn(0);
            ConnectionStore.SetValue(ConnectionModelFilter.ConvertIterToChildIter(child), CONN_TREE_COLUMN_EDITABLE, true);
            column.Area.ActivateCell(this, column.Cells[1], null, GetCellArea(ConnectionModelFilter.GetPath(child), column), CellRendererState.Selected);
        }

        /// <summary>
        /// After the base collapse the root is re-expanded and selected, so the top-level contents
        /// stay visible.
        /// </summary>
        public void CollapseAll()
        {
            base.CollapseAll();
            ExpandRoot();
        }

        public void EnableDragDrop()
        {
            if (canDragDrop)
            {
                return;
            }
            canDragDrop = true;
            DragBegin += OnDragBegin;
            DragDrop += OnDragDrop;
            ConnectionTreeStateHelper.EnableDragDrop();
        }

        /// <summary>
        /// Searches depth-first under each top-level row for an entry matching both the ID and the
        /// GroupMain, and returns a filter iter or TreeIter.Zero. When the first top-level row has
        /// no visible children the search stops at once, even if later roots have some.
        /// </summary>
        public TreeIter FindItem(Guid connectionId, string groupName, bool includeGroups = false)
        {
            if (!ConnectionModelFilter.GetIterFirst(out TreeIter child))
            {
                return TreeIter.Zero;
            }

            if (ConnectionModelFilter.IterNChildren(child) == 0)
            {
                return TreeIter.Zero;
            }

            do
            {
                TreeIter node = FindNode(child, connectionId, groupName, includeGroups);

                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            } while (ConnectionModelFilter.IterNext(ref child));

            return TreeIter.Zero;
        }

        /// <summary>
        /// Same traversal as the ID overload, delegating the comparison to the name-based FindNode.
        /// </summary>
        public TreeIter FindItem(string groupName)
        {
            if (!ConnectionModelFilter.GetIterFirst(out TreeIter child))
            {
                return TreeIter.Zero;
            }

            if (ConnectionModelFilter.IterNChildren(child) == 0)
            {
                return TreeIter.Zero;
            }

            do
            {
                TreeIter node = FindNode(child, groupName);

                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            } while (ConnectionModelFilter.IterNext(ref child));

            return TreeIter.Zero;
        }

        public void NotifyCurrentConnectionListChanged()
        {
        }

        /// <summary>
        /// Reloads through LoadConnections, which picks the source of connections from ViewMode.
        /// </summary>
        public void RefreshView(bool checkOnline)
        {
            LoadConnections();
        }


        /// <summary>
        /// Main call to load connection in the Tree.
        /// </summary>
        public void LoadConnectionList(Connection[] connections, bool saveState = true)
        {

            // The selection is captured before ClearConnectionTree destroys the rows, so the same
            // connections can be reselected after the rebuild.
            Connection[] selectedConns = CurrentSelection;
            // Expansion state is saved before clearing so that LoadState can reopen the same
            // groups once the new rows exist.
            if (firstLoadDone && saveState)
            {
                ConnectionTreeStateHelper.SaveState();
            }

            ClearConnectionTree();

            // Custom folder mode builds a completely different layout and skips state restoration
            // and filtering below.
            if (IsCustomFolderMode)
            {
                LoadConnectionListInCustomFolders(connections);
                return;
            }

            // Each unavailable case leaves a single status row, with its text as a StringTag, and
            // selects it. No roots, groups or entries are added.
            if (!RegistrationManager.IsReady ||

                (DataSourceManager.DataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition))
            {
                SessionsRoot = AddNode(UIResources.lblNoEnterpriseLicenseFound);
                Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            }

            // Private vault view checks the private connection service instead of the main
            // connection manager.
            bool isConnected = ConnectionManager.IsReady;
            if (ViewMode == ConnectionViewMode.PrivateVault)
            {
                isConnected = Kernel.PrivateConnectionService.IsReady;
            }

            if (!isConnected && !OfflineManager.IsOffline)
            {
                SessionsRoot = AddNode(RepositoryManager.IsLocked ? UIResources.lblLocked : UIResources.lblNotConnected);
                Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            }

            if (OfflineManager.IsOffline && RepositoryManager.IsLocked)
            {
                SessionsRoot = AddNode(UIResources.lblLocked);
                Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            }




            // Roots are appended in the order sessions, credentials, tools, so the sessions root,
            // when present, is FirstVisibleItem. AddNode's StringTag on each root is replaced by
            // an IntTag here so that root rows are never taken for groups.
            if (CanLoadSessionRoot(connections))
            {
                SessionsRoot = AddNode(GetRootText());
                ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_TAG, new IntTag(SESSION_ROOT_TAG));
            }

            if (!DataSourceManager.MergeCredentials || ShowCredentialGroupOnly)
            {
                if (CanLoadCredentialRoot(connections))
                {
                    CredentialsRoot = AddNode(UIResources.gbCredentials);
                    ConnectionStore.SetValue(CredentialsRoot, CONN_TREE_COLUMN_TAG, new IntTag(CREDENTIAL_ROOT_TAG));
                }
            }

            if (!DataSourceManager.MergeSessionTools || ShowSessionToolGroupOnly)
            {
                if (CanLoadSessionToolRoot(connections))
                {
                    SessionToolsRoot = AddNode(BusinessResources.ConnectionType_TypingMacros);
                    ConnectionStore.SetValue(SessionToolsRoot, CONN_TREE_COLUMN_TAG, new IntTag(TOOL_ROOT_TAG));
                }
            }

            // With no connections the roots are opened and the method returns early, skipping
            // state restoration, reselection and ApplyFilter.
            if (connections.Length == 0)
            {
                ExpandRoot();
                return;
            }

            // Unfiltered trees create every group node up front, including empty groups. Filtered
            // trees only get the groups their entries' GroupMain paths create in
            // LoadConnectionInTreeNode. Credential and tool groups are created without a group
            // Connection, so they keep the default folder image.
            if (!IsFiltered)
            {
                foreach (Connection conn in Kernel.GroupConnectionService.GetConnectionGroupList(connections, false, true))
                {
                    switch (conn.ConnectionType)
                    {
                        case ConnectionType.Credential:
                            CreateGroup(DataSourceManager.MergeCredentials ? SessionsRoot : CredentialsRoot, conn.GroupMain, null);
                            break;
                        case ConnectionType.Tool:
                            CreateGroup(DataSourceManager.MergeSessionTools ? SessionsRoot : SessionToolsRoot, conn.GroupMain, null);
                            break;
                        default:
                            var root = GetGroupRoot(conn);
                            CreateGroup(root, conn.GroupMain, AsGroup(conn));
                            break;
                    }
                }
            }

           

            // Array.Reverse works in place, so the caller's array is reordered as well.
            if (OptionManager.Options.ShowTreeViewGroupLast)
            {
                Array.Reverse(connections);
            }

            foreach (Connection conn in connections)
            {
                switch (conn.ConnectionType)
                {
                    // The Credential and Tool cases skip the debug log below and go to the same
                    // root their groups were created under.
                    case ConnectionType.Credential:
                        // Credentials and tools go under the same root as their groups above.
                        LoadConnectionInTreeNode(DataSourceManager.MergeCredentials ? SessionsRoot : CredentialsRoot, TreeIter.Zero, conn);
                        continue;
                    case ConnectionType.Tool:
                        LoadConnectionInTreeNode(DataSourceManager.MergeSessionTools ? SessionsRoot : SessionToolsRoot, TreeIter.Zero, conn);
                        continue;
                }

                LogManager.LogDebug(conn.ConnectionType == ConnectionType.Group ? $"Loading Group {conn.Name} [{conn.ID}]" : $"Loading Connection {conn.Name} [{conn.ID}]", DebugLevel.Debug);

                TreeIter root = GetGroupRoot(conn);
                LoadConnectionInTreeNode(root, TreeIter.Zero, conn);
                
            }


            // Favorite view never restores saved state. Otherwise the root is expanded only when
            // LoadState did not restore anything.
            if (ViewMode != ConnectionViewMode.Favorite && !ConnectionTreeStateHelper.LoadState())
            {
                ExpandRoot();
            }

            if (selectedConns != null && selectedConns.Length > 0)
            {
                SelectConnections(selectedConns, true);
            }
            else
            {
                ExpandRoot();
            }
            // Visibility is recomputed with the last applied filter text. ApplyFilter also
            // relabels the root and may adjust the selection made just above.
            ApplyFilter(IsFiltered ? FilterManager.LastAppliedFilter : string.Empty);


            if (!firstLoadDone)
            {
                firstLoadDone = true;
            }
        }


        /// <summary>
        /// Starts from the first top-level row and resolves, creating where needed, the group path
        /// below it. An empty name returns that first row itself, and an empty tree returns
        /// TreeIter.Zero.
        /// </summary>
        public TreeIter LoadGroup(string groupName, bool selectGroupNode)
        {
            if (!ConnectionModelFilter.GetIterFirst(out TreeIter root))
            {
                return TreeIter.Zero;
            }

            if (!string.IsNullOrEmpty(groupName))
            {
                root = FindTreeNodeGroup(root, groupName, null);
            }

            return root;
        }

        /// <summary>
        /// Trigger by the load connection of the screen
        /// Handle credential loading on a non credential only screen
        /// </summary>
        /// <param name="connections"></param>
        public void LoadGroups(Connection[] connections)
        {
            // Group nodes are created under the credentials, tools or sessions root by type.
            // Credential and tool groups carry no group Connection, so they keep the default
            // image. The whole tree is then expanded.
            foreach (Connection conn in GroupConnectionManager.GetConnectionGroupList(connections, ShowCredentialGroupOnly, LoadCredentialsInSessions))
            {
                switch (conn.ConnectionType)
                {
                    case ConnectionType.Credential:
                        CreateGroup(CredentialsRoot, conn.GroupMain, null);
                        break;
                    case ConnectionType.Tool:
                        CreateGroup(SessionToolsRoot, conn.GroupMain, null);
                        break;
                    default:
                        CreateGroup(ShowCredentialGroupOnly ? CredentialsRoot : SessionsRoot, conn.GroupMain, AsGroup(conn));
                        break;
                }
            }
            ExpandAll();
        }

        public void LoadTreeState()
        {
            ConnectionTreeStateHelper.LoadState();
        }

        public void LoadSelectionState()
        {
            ConnectionTreeStateHelper.LoadSelectionState();
        }

        public void SaveTreeState()
        {
            ConnectionTreeStateHelper.SaveState();
        }

        /// <summary>
        /// ExpandToSelectedEntry matches by ID only. The scroll goes to the first selected row,
        /// which is not this connection when extendSelection adds to an earlier one.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            ExpandToSelectedEntry(connection, extendSelection);
            ScrollToSelectedConnection();
        }

        public void SelectConnection(Connection connection)
        {
            SelectConnection(connection, false);
        }

        /// <summary>
        /// All rows are located before any selection changes. The first match replaces the
        /// selection and each later one extends it, while connections without a row are skipped. A
        /// row that GetConnection resolves to null, such as the sessions root, selects nothing.
        /// </summary>
        public void SelectConnections(Connection[] connections, bool includeGroups = false)
        {
            bool extendSelection = false;
            foreach (TreeIter node in connections.Select(connection => FindItem(connection.ID, connection.GroupMain, includeGroups)).ToArray())
            {
                if (!node.Equals(TreeIter.Zero))
                {
                    TreePath path = ConnectionModelFilter.GetPath(node);
                    SelectConnection(GetConnection(path), extendSelection);
                    extendSelection = true;
                }
            }
        }

        /// <summary>
        /// Looks the group up with allowNull false and selects the first visible row with the same
        /// ID. When none is found, the selection is left as it was.
        /// </summary>
        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            Connection connection = FindConnectionGroup(groupName, false);
            SelectConnection(connection);
        }

        #endregion Public functions

        #region ITreeListSource

        public ITreeListNode[] CurrentSelectedNodes { get; }

        public ITreeList TreeView { get; }

        #endregion ITreeListSource

        /// <summary>
        /// Finds the entry in the store, so rows hidden by the filter count too, by ID, group path
        /// and remote application. The connected icon is set only if the entry is opened embedded
        /// and belongs to the current data source.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!GetConnectionIter(id, groupName, remoteAppName, out TreeIter iter))
            {
                return;
            }

            if (!(ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection) ||
                connection.ID != id ||
                !connection.IsRemoteApp(remoteAppName) ||
                groupName != connection.GroupMain ||
                !OpenedConnectionManager.IsOpenedEmbedded(connection))
            {
                return;
            }

            // Entries of another data source that share the ID keep their normal icon.
            if (connection.DataSourceID != Kernel.ConnectionService.DataSource.ID)
            {
                return;
            }

            ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }

        /// <summary>
        /// Restores the entry's own small image with the check-out or favorite overlay, undoing the
        /// connected icon.
        /// </summary>
        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!GetConnectionIter(id, groupName, remoteAppName, out TreeIter node))
            {
                return;
            }

            if (!(ConnectionStore.GetValue(node, CONN_TREE_COLUMN_TAG) is Connection connection))
            {
                return;
            }

            Pixbuf image = connection.SmallImage.ToPixbuf();
            ConnectionStore.SetValue(node, CONN_TREE_COLUMN_IMAGE, GetEntryImage(connection, image));
        }

        protected static bool HasConnectionType(Connection[] connections, ConnectionType connectionType)
        {
            if (connections.IsNullOrEmpty())
            {
                return false;
            }

            foreach (Connection connection in connections)
            {
                if (connection.ConnectionType == connectionType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any group among the connections is marked credential-only, which justifies a
        /// credentials root even without credential entries.
        /// </summary>
        protected static bool HasCredentialGroup(Connection[] connections)
        {
            if (connections.IsNullOrEmpty())
            {
                return false;
            }

            foreach (Connection connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.Group && connection.GroupDetails.IsCredendialOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in precedence order. Credentials merged into sessions means no separate root, and
        /// a credentials-only tree always has one. A session-only or tool-only tree has none.
        /// Otherwise the root needs at least one credential entry or credential group, and the
        /// filter options must include credentials or the tree must use its own filter.
        /// </summary>
        protected virtual bool CanLoadCredentialRoot(Connection[] connections)
        {
            if (LoadCredentialsInSessions)
            {
                return false;
            }
            if (ShowCredentialGroupOnly)
            {
                return true;
            }
            if (ShowSessionGroupOnly || ShowSessionToolGroupOnly)
            {
                return false;
            }
            return (HasConnectionType(connections, ConnectionType.Credential) || HasCredentialGroup(connections)) &&
                    (OptionManager.Options.IncludeCredentialsInFilter || !UseOptionFilter);
        }

        /// <summary>
        /// Under the option filter the sessions root is always added unless one of the Show flags
        /// rules it out. With its own filter the tree adds the root only if some connection is a
        /// session, data entry, contact or document type, or a credential or tool that is merged
        /// into sessions.
        /// </summary>
        protected virtual bool CanLoadSessionRoot(Connection[] connections)
        {
            if (ShowSessionGroupOnly)
            {
                return true;
            }
            if (LoadCredentialsInSessions && ShowCredentialGroupOnly)
            {
                return false;
            }
            if (ShowSessionToolGroupOnly)
            {
                return false;
            }
            if (!UseOptionFilter)
            {
                foreach (Connection c in connections)
                {
                    if (ConnectionDefinitionManager.IsSessionType(c, true) ||
                        ConnectionDefinitionManager.IsDataEntryType(c, true) ||
                        ConnectionDefinitionManager.IsContactType(c, true) ||
                        ConnectionDefinitionManager.IsDocumentType(c, true))
                    {
                        return true;
                    }
                }

                if (LoadCredentialsInSessions)
                {
                    foreach (Connection c in connections)
                    {
                        if (ConnectionDefinitionManager.IsCredentialType(c, true))
                        {
                            return true;
                        }
                    }
                }

                if (DataSourceManager.MergeSessionTools)
                {
                    foreach (Connection c in connections)
                    {
                        if (ConnectionDefinitionManager.IsSessionScriptToolType(c, true))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A tools root appears in a tools-only tree. It is suppressed for session-only or
        /// credential-only trees and when the option hides the tool node. Otherwise it needs tool
        /// entries and filter options that include them.
        /// </summary>
        protected virtual bool CanLoadSessionToolRoot(Connection[] connections)
        {
            if (ShowSessionToolGroupOnly)
            {
                return true;
            }
            if (ShowSessionGroupOnly || ShowCredentialGroupOnly || OptionManager.Options.HideMacroScriptToolNode)
            {
                return false;
            }
            return HasConnectionType(connections, ConnectionType.Tool) &&
                    (OptionManager.Options.IncludeSessionToolsInFilter || !UseOptionFilter);
        }

        #region Load Connections

        private void LoadConnections()
        {
            switch (ViewMode)
            {
                // Favorites are laid out as custom folders, so CustomFolderManager must be set in
                // this mode. Formatted names are reset before loading so they reflect current
                // favorite properties.
                case ConnectionViewMode.Favorite:
                    Connection[] selectionConnections = CurrentConnections;
                    var connectionLoad = FavoriteManager.GetFavorites(FavoriteView.ListExtended);

                    foreach (Connection conn in connectionLoad)
                    {
                        //reset formatted name to trigger a reload of the formatted name based on new favorite properties
                        conn.ResetNameFormatted();
                    }

                    LoadConnectionListInCustomFolders(connectionLoad);
                    SelectConnections(selectionConnections);
                    break;
                case ConnectionViewMode.PrivateVault:
                    Kernel.PrivateConnectionService.Refresh();
                    LoadConnectionList(Kernel.PrivateConnectionService.Connections);
                    break;
                // The default mode reloads only when the connection service reports a change, or
                // when a reload was forced after a rename or on first use.
                default:
                    if (Kernel.ConnectionService.RefreshConnections() || forceRefreshConnectionView)
                    {
                        forceRefreshConnectionView = false;
                        LoadConnectionList(Kernel.ConnectionService.Connections);
                    }
                    break;
            }
        }

        #endregion Load Connections

        /// <summary>
        /// An unknown image index (-1) falls back to the image at index 0.
        /// </summary>
        private static Pixbuf GetGroupImage(Connection connectionGroup)
        {
            int index = ImageManager.GetImageIndex(connectionGroup, false);
            if (index == -1)
            {
                index = 0;
            }
            return ImageManager.GetSmallImage(index).ToPixbuf();
        }

        /// <summary>
        /// Null input becomes an empty array. With the hide option on, null items are removed, and
        /// the two clauses together drop every connection whose Status equals the fixed status
        /// value compared here. The first clause drops such groups and the second drops such
        /// non-groups.
        /// </summary>
        private Connection[] FilterConnections(Connection[] connections)
        {
            if (connections == null)
            {
                connections = new Connection[0];
            }

            if (OptionManager.Options.TreeViewHideExpiredEntries)
            {
                connections = connections.Where(c => (c != null) && (c.ConnectionType != ConnectionType.Group || !(c.Status == "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}"))
                                                     && (!OptionManager.Options.TreeViewHideExpiredEntries || c.ConnectionType == ConnectionType.Group || c.Status != "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}")).ToArray();
            }

            return connections;
        }

        /// <summary>
        /// Builds the favorites or custom-folder layout: a single root, one node path per folder
        /// holding the entries its IDs name, then every unclaimed entry directly under the root.
        /// The finally block runs ShowAll even after the early status returns.
        /// </summary>
        private void LoadConnectionListInCustomFolders(Connection[] connections)
        {
            using (DebugStopwatchManager.Create("TreeView.LoadConnectionList", true, ProfilerLevel.Default))
            {
                connections = FilterConnections(connections);
                LogManager.LogDebug($"Tree view is loading {connections.Length} connections", DebugLevel.Debug);

                using (DebugStopwatchManager.Create("BeginUpdate", true, ProfilerLevel.Default))
                {
                    try
                    {
                        ClearConnectionTree();

                        if (!RegistrationManager.IsReady ||
                            (DataSourceManager.DataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition))
                        {
                            ConnectionStore.AppendValues(null, UIResources.lblNoEnterpriseLicenseFound, null, true);
                            return;
                        }

                        if (!ConnectionManager.IsReady && !OfflineManager.IsOffline)
                        {
                            ConnectionStore.AppendValues(null, UIResources.lblNotConnected, null, true);
                            return;
                        }

                        // A sorted working copy. Each entry claimed by a folder is removed from
                        // it, so an entry appears at root level only when no folder listed it.
                        List<Connection> copyConnections = new List<Connection>(connections.OrderBy(c => c.NameFormatted, StringComparer.OrdinalIgnoreCase));
                        ICustomConnectionFolder[] folders = CustomFolderManager.Folders;
                        GetRootText();
                        SessionsRoot = InsertRoot();
                        //If the first element is ordered by name, Favorites root is shown, then need to reorder elements
                        if (folders.Length > 0)
                        {
                            ICustomConnectionFolder temp = folders[0];
                            folders[0] = folders[folders.Length - 1];
                            folders[folders.Length - 1] = temp;
                        }

                        foreach (ICustomConnectionFolder folder in folders)
                        {
                            TreeIter groupRoot = CreateGroupCustomFolder(SessionsRoot, folder);
                            foreach (string id in folder.IDs)
                            {
                                // Folder IDs are compared with the entry ID's string form,
                                // ignoring case. The first folder that lists an entry claims it,
                                // so later folders fall back to CreateFromPayload for that ID.
                                Connection newConn = copyConnections.Find(c => c != null && c.ID.ToString().AreCaseInsensitiveEquals(id));

                                if (newConn != null)
                                {
                                    copyConnections.Remove(newConn);
                                    CreateConnectionNode(groupRoot, newConn);
                                }
                                else //support what is coming from Favorites which are not in the original list of connections
                                {
                                    // IDs without a loaded entry are rebuilt from the folder's
                                    // payload and shown only when their repository exists and is
                                    // accessible.
                                    newConn = folder.CreateFromPayload(id);
                                    if (newConn != null && RepositoryManager.HasAccessToRepositoryAndExists(newConn.RepositoryID))
                                         CreateConnectionNode(groupRoot, newConn);
                                }
                            }
                        }


                        foreach (Connection conn in copyConnections.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                        {
                            CreateConnectionNode(SessionsRoot, conn);
                        }


                        // Path "0" is the root just inserted, so the root and its folders open.
                        ExpandToPath(new TreePath("0"));
                    }
                    finally
                    {
                        ShowAll();
                    }
                }
            }
        }

        /// <summary>
        /// The root row has the favorites image and label and a null tag, so it is neither a group
        /// nor an entry to the selection properties. It is also recorded as SessionsRoot.
        /// </summary>
        private TreeIter InsertRoot()
        {
            TreeIter root = ConnectionStore.AppendValues(ImageResources.NavFavoritesSmall.ToPixbuf(), UIResources.mnuFavorites, null, true);
            SessionsRoot = root;
            return root;
        }

        /// <summary>
        /// A folder with no name places its entries directly under the root.
        /// </summary>
        private TreeIter CreateGroupCustomFolder(TreeIter root, ICustomConnectionFolder folder)
        {
            if (string.IsNullOrEmpty(folder.Name))
            {
                return root;
            }

            return FindTreeNodeCustomFolder(root, folder.Name, folder);
        }

        /// <summary>
        /// Walks or creates the backslash path for a folder and tags the final node with the
        /// folder. For example, "Work\Servers\" is trimmed to "Work\Servers", then "Work" and
        /// "Work\Servers" are resolved in turn. An empty name becomes "(Default)".
        /// </summary>
        private TreeIter FindTreeNodeCustomFolder(TreeIter treeNode, string groupName, ICustomConnectionFolder folder)
        {
            if (treeNode.Equals(null))
            {
                return TreeIter.Zero;
            }

            if (string.IsNullOrEmpty(groupName))
            {
                groupName = "(Default)";
            }

            groupName = groupName.TrimEnd(new[] { '\\' });

            Dictionary<string, TreeIter> groupList = GetGroupsDictionary(treeNode);

            if (groupList.ContainsKey(groupName))
            {
                return groupList[groupName];
            }

            string[] tokens = groupName.Split(new[] { '\\' });
            string sub = string.Empty;

            foreach (string token in tokens)
            {
                if (!string.IsNullOrEmpty(sub))
                {
                    sub += $"\\{token}";
                }
                else
                {
                    sub = token;
                }

                treeNode = FindTreeNodeSubGroupCustomFolder(treeNode, sub, token, folder);
            }

            ConnectionStore.SetValue(treeNode, CONN_TREE_COLUMN_TAG, folder);

            return treeNode;
        }

        /// <summary>
        /// Cached by full path. A new node shows only the last path segment and is tagged with the
        /// folder itself rather than a StringTag, so it is not treated as a group by the selection
        /// properties.
        /// </summary>
        private TreeIter FindTreeNodeSubGroupCustomFolder(TreeIter root, string groupName, string text, ICustomConnectionFolder folder)
        {
            string id = groupName;
            Dictionary<string, TreeIter> groupDisc = GetGroupsDictionaryFavs(root);

            if (groupDisc.ContainsKey(id))
            {
                return groupDisc[id];
            }

            TreeIter connectionStore = ConnectionStore.AppendValues(root, ImageResources.GroupFolderSmall.ToPixbuf(), TrimGroup(groupName), folder, true);

            if (!groupDisc.ContainsKey(groupName))
            {
                groupDisc.Add(id, connectionStore);
            }

            return connectionStore;
        }

        /// <summary>
        /// Keeps the last backslash segment, so "A\B\C" displays as "C" and a name without
        /// backslashes is returned whole.
        /// </summary>
        private string TrimGroup(string groupName)
        {
            string[] tokens = groupName.Split(new[] { '\\' });

            return tokens[tokens.Length - 1];
        }

        /// <summary>
        /// Custom-folder counterpart of GetGroupsDictionary. It keys the shared groupNodes cache by
        /// the iter that IterParent writes out for the given node.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionaryFavs(TreeIter treeIter)
        {
            TreeIter parent = treeIter;

            ConnectionStore.IterParent(out TreeIter sub, parent);
            if (!sub.Equals(null))
            {
                parent = sub;
            }

            if (!groupNodes.ContainsKey(parent))
            {
                groupNodes.Add(parent, new Dictionary<string, TreeIter>());
            }

            return groupNodes[parent];
        }

        private TreeIter CreateConnectionNode(TreeIter parent, Connection connection)
        {
            return ConnectionStore.AppendValues(parent, ConnectionToValues(connection));
        }

        /// <summary>
        /// Only four values are given, so the editable column keeps its default of false. The tag
        /// is the Connection and the row starts visible.
        /// </summary>
        private object[] ConnectionToValues(Connection connection)
        {
            return new object[] { connection.SmallImage.ToPixbuf(), connection.NameFormatted, connection, true };
        }

        /// <summary>
        /// Top-level row with no image and the text repeated as a StringTag. Callers that need a
        /// root overwrite the tag with an IntTag.
        /// </summary>
        private TreeIter AddNode(string text)
        {
            return ConnectionStore.AppendValues(null, text, new StringTag(text), true);
        }

        private Connection AsGroup(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Group)
            {
                return null;
            }

            return connection;
        }

        // treeNode: node that hold the connection group
        // connectionGroup: connection group associated to the node.
        private void AssignGroupValues(TreeIter treeNode, Connection connectionGroup)
        {
            // Nothing is changed for a missing node or when no real group Connection is known,
            // leaving the folder image chosen at creation.
            if (treeNode.Equals(TreeIter.Zero) || connectionGroup == null)
            {
                return;
            }

            TreeStore store = ConnectionStore;
            Pixbuf groupImage = GetGroupImage(connectionGroup);
            // The group's own image, with any check-out or favorite overlay, replaces the default
            // one.
            store.SetValue(treeNode, CONN_TREE_COLUMN_IMAGE, GetEntryImage(connectionGroup, groupImage));

            if (connectionGroup.GroupMain != connectionGroup.GroupNameFormatted)
            {
                // group name is partial.
                store.SetValue(treeNode, CONN_TREE_COLUMN_NAME, connectionGroup.GroupNameFormatted);
            }
        }

        /// <summary>
        /// Empties the store row by row while the selection handler is detached, so the removals do
        /// not fire OnSelectionChange. The group cache is cleared afterwards because every cached
        /// iter becomes invalid.
        /// </summary>
        private void ClearConnectionTree()
        {
            Selection.Changed -= OnTreeSelectionChanged;
            List<TreePath> paths = new List<TreePath>();

            ConnectionStore.Foreach((model, path, iter) =>
            {
                // Copies are kept because the path passed to the Foreach callback belongs to the
                // iteration.
                paths.Add(path.Copy());
                return false;
            });
            // Paths come in pre-order. Reversing them removes children and later siblings first,
            // so the remaining paths stay valid. For example, 0, 0:0, 0:1, 1 are removed as 1,
            // 0:1, 0:0, 0.
            paths.Reverse();
            foreach (TreePath path in paths)
            {
                if (ConnectionStore.GetIter(out TreeIter iter, path))
                {
                    ConnectionStore.Remove(ref iter);
                }
            }

            groupNodes.Clear();

            Selection.Changed += OnTreeSelectionChanged;
        }

        /// <summary>
        /// Adds one overlay at most. A check-out mark (green for the current user, red for others)
        /// wins over the favorite mark, and the favorite mark is shown only when the option is on
        /// and the entry has a favorite status.
        /// </summary>
        private static Pixbuf GetEntryImage(Connection connection, Pixbuf image)
        {
            if (connection == null)
            {
                return image;
            }

            Pixbuf additional = null;

            if (ConnectionStateManager.IsCheckedOut(connection))
            {
                additional = (Pixbuf)(ConnectionStateManager.IsCheckOutFromCurrentUser(connection)
                                 ? ImageResources.CheckOutGreenOverlaySmall
                                 : ImageResources.CheckOutRedOverlaySmall);
            }
            else if (OptionManager.Options.ShowFavoriteInConnectionList && connection.FavoriteStatus != FavoriteStatus.None)
            {
                additional = (Pixbuf)connection.FavoriteImage;
            }

            if (additional != null)
            {
                // The overlay is drawn on a copy so the shared source image is not altered.
                // Composite uses scale 1, no offset and full alpha, over the whole image.
                image = image.Copy();
                additional.Composite(image, 0, 0, image.Width, image.Height, 0, 0, 1, 1, InterpType.Nearest, 255);
            }
            return image;
        }

        /// <summary>
        /// Entries without a group need no node, so an empty name creates nothing.
        /// </summary>
        private void CreateGroup(TreeIter root, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            FindTreeNodeGroup(root, groupName, connectionGroup);
        }

        /// <summary>
        /// Toggles the row's expansion. Rows without visible children are ignored.
        /// </summary>
        private void ExpandCollapse(TreePath path)
        {
            ConnectionModelFilter.GetIter(out TreeIter child, path);
            if (!ConnectionModelFilter.IterHasChild(child))
            {
                return;
            }

            if (GetRowExpanded(path))
            {
                CollapseRow(path);
            }
            else
            {
               ExpandRow(path, false);
            }
        }

        /// <summary>
        /// Expands the first top-level row if it has children and, by default, selects it.
        /// </summary>
        private void ExpandRoot(bool selectRoot = true)
        {
            TreePath root = ConnectionModelFilter.GetPath(FirstVisibleItem);

            if (ConnectionModelFilter.IterHasChild(FirstVisibleItem))
            {
                ExpandRow(root, false);
            }

            if (selectRoot)
            {
                Selection.SelectPath(root);
            }
        }

        /// <summary>
        /// Scans the visible rows in pre-order and takes the first one whose entry or resolved
        /// group has the same ID; GroupMain is not compared. It then expands the ancestors and
        /// selects the row. When nothing matches, or the entry is null, the selection is untouched.
        /// </summary>
        private void ExpandToSelectedEntry(Connection selectedEntry, bool extendSelection = false)
        {
            TreePath path = new TreePath("0");
            bool pathFound = false;

            if (selectedEntry != null)
            {

                Model?.Foreach((model, treePath, iter) =>
                {
                    object val = model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    Connection selEntry = val as Connection ?? FindConnectionGroup((val as StringTag)?.Value, false);
                    Guid id = selEntry?.ID ?? Guid.Empty;

                    if (id != selectedEntry.ID)
                    {
                        return false;
                    }

                    path = treePath.Copy();
                    pathFound = true;

                    return true;
                });
            }

            if (!pathFound)
            {
                return;
            }

            if (!extendSelection)
            {
                Selection.UnselectAll();
            }

            ExpandToPath(path);
            Selection.SelectPath(path);
        }

        /// <summary>
        /// The engine is chosen from the global UI view mode, not from this tree's ViewMode.
        /// </summary>
        private Connection FindConnectionGroup(string currentGroup, bool allowNull = true)
        {
            if (Kernel.UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.PrivateVault)
            {
                return Managers.EngineCurrencyManager.PrivateVaultEngine.FindConnectionGroup(currentGroup, allowNull);
            }
            else
            {
                return Managers.EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(currentGroup, allowNull);
            }
        }

        /// <summary>
        /// Depth-first pre-order search in filter coordinates. A row matches when its Connection
        /// has the same ID and GroupMain. Group rows take part only with includeGroups, looked up
        /// in the data source engine. An empty ID returns TreeIter.Zero at once.
        /// </summary>
        private TreeIter FindNode(TreeIter nodeParam, Guid connectionID, string groupName, bool includeGroups = false)
        {
            if (connectionID == Guid.Empty || nodeParam.Equals(TreeIter.Zero))
            {
                return TreeIter.Zero;
            }

            object val = ConnectionModelFilter.GetValue(nodeParam, CONN_TREE_COLUMN_TAG);
            Connection compareConnection = val as Connection;

            if (includeGroups && compareConnection == null && val is StringTag stringTag)
            {
                compareConnection = Managers.EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(stringTag.Value);
            }

            if (compareConnection != null && compareConnection.ID == connectionID && compareConnection.GroupMain == groupName)
            {
                return nodeParam;
            }

            int count = 0;
            // IterNthChild fails once count passes the last child, which ends the loop.
            while (ConnectionModelFilter.IterNthChild(out TreeIter iter, nodeParam, count++))
            {
                var node = FindNode(iter, connectionID, groupName, includeGroups);
                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            }

            return TreeIter.Zero;
        }

        /// <summary>
        /// When favorites are current, an entry's Name is compared. Otherwise the tag read as a
        /// string is compared with the requested name.
        /// </summary>
        private TreeIter FindNode(TreeIter nodeParam, string groupParam)
        {
            if (nodeParam.Equals(TreeIter.Zero))
            {
                return TreeIter.Zero;
            }

            object val = ConnectionModelFilter.GetValue(nodeParam, CONN_TREE_COLUMN_TAG);
            Connection entry = val as Connection;
            string name;
            if (FavoriteManager.IsCurrent)
            {
                name = entry?.Name;
            }
            else
            {
                name = val as string;
            }

            if (name != null && name == groupParam)
            {
                return nodeParam;
            }

            int count = 0;
            while (ConnectionModelFilter.IterNthChild(out TreeIter iter, nodeParam, count++))
            {
                var node = FindNode(iter, groupParam);
                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            }
            return TreeIter.Zero;
        }

        /// <summary>
        /// Resolves a full group path to its node, creating missing levels. "A\B\" is trimmed to
        /// "A\B", and the code walks "A", then "A\B". A path already cached returns directly, and
        /// only the final node receives the group Connection's image and text.
        /// </summary>
        private TreeIter FindTreeNodeGroup(TreeIter treeNode, string groupName, Connection connectionGroup)
        {
            if (String.IsNullOrEmpty(groupName))
            {
                groupName = "(Default)";
            }

            groupName = groupName.TrimEnd('\\');

            Dictionary<string, TreeIter> groupList = GetGroupsDictionary(treeNode);

            if (groupList.ContainsKey(groupName))
            {
                return groupList[groupName];
            }

            string[] tokens = groupName.Split('\\');
            string sub = string.Empty;

            foreach (string token in tokens)
            {
                if (!String.IsNullOrEmpty(sub))
                {
                    sub = $"{sub}\\{token}";
                }
                else
                {
                    sub = token;
                }

                treeNode = FindTreeNodeSubGroup(treeNode, sub, token);
            }

            if (connectionGroup != null && !treeNode.Equals(TreeIter.Zero))
            {
                AssignGroupValues(treeNode, connectionGroup);
            }

            return treeNode;
        }

        /// <summary>
        /// Looks up the path in the cache first, then among the root's direct children by
        /// StringTag, and only then appends a new node. A new node shows the last segment as text
        /// and is tagged with the full path. Nodes found by the scan are not added to the cache.
        /// </summary>
        private TreeIter FindTreeNodeSubGroup(TreeIter root, string groupName, string text)
        {
            // Find the connection group from the group full name
            Dictionary<string, TreeIter> groupDisc = GetGroupsDictionary(root);

            if (groupDisc.ContainsKey(groupName))
            {
                return groupDisc[groupName];
            }

            TreeStore store = ConnectionStore;

            // manually search in connection store
            if (store.IterChildren(out TreeIter iter, root))
            {
                do
                {
                    if (store.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tagGroupName &&
                        tagGroupName.Value == groupName)
                    {
                        return iter;
                    }
                } while (store.IterNext(ref iter));
            }

            // New group name, add group node
            Pixbuf image = ImageManager.GetSmallImage(0).ToPixbuf();
            Connection conn = FindConnectionGroup(groupName);

            // Nodes directly under the sessions root keep the default image; deeper nodes take the
            // image of their group Connection.
            if (!root.Equals(SessionsRoot))
            {
                image = GetGroupImage(conn);
            }

            TreeIter stringTagGroupName = store.AppendValues(root, GetEntryImage(conn, image), text, new StringTag(groupName), true);


            if (!groupDisc.ContainsKey(groupName))
            {
                groupDisc.Add(groupName, stringTagGroupName);
            }

            return stringTagGroupName;
        }

        /// <summary>
        /// Maps a filter path to the Connection behind it: null for the sessions root, the entry
        /// itself, or the group looked up by path. Any other tag yields null.
        /// </summary>
        private Connection GetConnection(TreePath path)
        {
            if (!(Model is TreeModelFilter filter) || !filter.GetIter(out TreeIter node, path))
            {
                return null;
            }

            if (filter.ConvertIterToChildIter(node).Equals(SessionsRoot))
            {
                return null;
            }

            // Entry
            if (filter.GetValue(node, CONN_TREE_COLUMN_TAG) is Connection connection)
            {
                return connection;
            }

            // Group
            if (!(filter.GetValue(node, CONN_TREE_COLUMN_TAG) is StringTag groupName))
            {
                return null;
            }

            return FindConnectionGroup(groupName.Value, false);
        }

        /// <summary>
        /// Searches the whole store, hidden rows included, and returns a store iter. A match
        /// requires the ID, the exact GroupMain and the remote application to agree.
        /// </summary>
        private bool GetConnectionIter(Guid id, string groupName, string remoteAppName, out TreeIter iter)
        {
            TreeIter connectionIter = TreeIter.Zero;
            ConnectionStore.Foreach((treeModel, path, treeIter) =>
            {
                if (!(treeModel.GetValue(treeIter, CONN_TREE_COLUMN_TAG) is Connection connection))
                {
                    return false;
                }

                if (connection.ID != id || connection.GroupMain != groupName || !connection.IsRemoteApp(remoteAppName))
                {
                    return false;
                }

                connectionIter = treeIter;
                return true;
            });

            iter = connectionIter;

            return !connectionIter.Equals(TreeIter.Zero);
        }


        /// <summary>
        /// Collects the visible entries below a row, descending into every child that is not an
        /// entry. With includeConnectionGroup, each group row first contributes its real group
        /// Connection, or a virtual one when no real group exists. For example, a group "A" holding
        /// entry e1 and subgroup "A\B" with e2 gives [A, e1, A\B, e2].
        /// </summary>
        private Connection[] GetGroupConnections(ITreeModel model, TreeIter nodeParam, bool includeConnectionGroup)
        {
            List<Connection> connections = new List<Connection>();

            if (includeConnectionGroup)
            {
                // Add group connection
                if (model.GetValue(nodeParam, CONN_TREE_COLUMN_TAG) is StringTag nodeGroup)
                {
                    Connection conn = FindConnectionGroup(nodeGroup.Value);
                    if (conn != null)
                    {
                        connections.Add(conn);
                    }
                    else // Create a virtual group
                    {
                        connections.Add(ViewMode == ConnectionViewMode.PrivateVault
                                        ? ConnectionManager.CreateVirtualGroupConnection(nodeGroup.Value)
                                        : Managers.EngineCurrencyManager.DataSourceEngine.GetVirtualGroupConnection(nodeGroup.Value));
                    }
                }
            }

            if (model.IterHasChild(nodeParam))
            {
                int childTotal = model.IterNChildren(nodeParam);

                for (int childIdx = 0; childIdx < childTotal; ++childIdx)
                {
                    if (!model.IterNthChild(out TreeIter childNode, nodeParam, childIdx))
                    {
                        break;
                    }

                    object val = model.GetValue(childNode, CONN_TREE_COLUMN_TAG);

                    if (val is Connection connection)
                    {
                        connections.Add(connection);
                    }
                    else // Group
                    {
                        Connection[] children = GetGroupConnections(model, childNode, includeConnectionGroup);
                        if (children.Length != 0)
                        {
                            connections.AddRange(children);
                        }
                    }
                }
            }

            return connections.ToArray();
        }

        /// <summary>
        /// A node with no parent is its own key. Otherwise the node's parent is the key, so every
        /// child of one parent shares a dictionary of full paths.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeNode)
        {
            TreeIter parent = treeNode;

            if (ConnectionStore.IterParent(out TreeIter sub, parent))
            {
                parent = sub;
            }

            if (!groupNodes.ContainsKey(parent))
            {
                groupNodes.Add(parent, new Dictionary<string, TreeIter>());
            }

            return groupNodes[parent];
        }

        /// <summary>
        /// Every group tree hangs under the sessions root whatever the connection.
        /// </summary>
        private TreeIter GetGroupRoot(Connection connection)
        {
            return SessionsRoot;
        }

        /// <summary>
        /// Resolves the path through its string form in the filter, returning null when it does not
        /// resolve.
        /// </summary>
        private object GetTagFromPath(TreePath path)
        {
            if (ConnectionModelFilter.GetIterFromString(out TreeIter iter, path?.ToString()))
            {
                return ConnectionModelFilter.GetValue(iter, CONN_TREE_COLUMN_TAG);
            }
            return null;
        }

        /// <summary>
        /// Picks the root label in stages. A base label comes from the data source name, the
        /// generic session list label, the root connection's name or the vault label setting. For
        /// example, data source "Main" with vault "Ops" and the default setting gives "Main (Ops)".
        /// Favorite and private vault views replace the label, then the filtered and favorites-only
        /// suffixes are appended.
        /// </summary>
        private string GetRootText()
        {
            string rootText = ConnectionManager.DataSource.Name;
            if (!OptionManager.Options.ShowDataSourceNameInTreeView && Managers.ApplicationManager.IsRemoteDesktopManager)
            {
                rootText = UIResources.gbSessionList;
            }
            else if (ConnectionManager.IsReadyOrOffline && ConnectionManager.DataSource.IsReady)
            {
                Connection rootConnection = Managers.RootConnectionManager.HasRootConnection || ConnectionManager.DataSource.SupportDynamicRootCreation
                                                ? Managers.RootConnectionManager.RootConnection
                                                : null;
                if (rootConnection != null)
                {
                    // A root left at the default name, or empty, shows the data source or vault
                    // instead of its own name.
                    if (string.Equals(rootConnection.Name, RootConnectionManager.DEFAULT_ROOT_NAME, StringComparison.CurrentCultureIgnoreCase)
                            || rootConnection.Name == string.Empty)
                    {
                        rootText = ConnectionManager.DataSource.Name;

                        if (RepositoryManager.IsNoneRepositoryCurrent)
                        {
                            rootText = UIResources.lblNoSharedVaultsAvailable;
                        }
                        else if (RepositoryManager.Repository != null)
                        {
                            switch (ConnectionManager.DataSourceSettings.DefaultVaultRootLabel)
                            {
                                case VaultRootLabel.None:
                                    break;
                                case VaultRootLabel.OnlyVaultName:
                                    rootText = RepositoryManager.RepositoryName;
                                    break;
                                default:
                                    if (RepositoryManager.Repository.Name != UIResources.lblDefault)
                                    {
                                        rootText = $"{rootText} ({RepositoryManager.Repository.Name})";
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        rootText = rootConnection.Name;
                    }
                }
            }

            switch (ViewMode)
            {
                case ConnectionViewMode.Favorite:
                    rootText = UIResources.lblFavorites;
                    break;
                case ConnectionViewMode.PrivateVault:
                    rootText = UIResources.mnuPrivateVault;
                    break;
                default:
                    break;
            }

            if (IsFiltered)
            {
                rootText = $"{rootText} {UIResources.lblFilteredWithParenthesis}";
            }

            if (IsFavorites)
            {
                rootText = $"{rootText} - {UIResources.lblFavoritesOnly}";
            }

            return rootText;
        }

        /// <summary>
        /// With the tree's own filter, a non-null entry passes when its normalized Name contains
        /// the normalized CustomFilterString, or always when the string is empty. For example,
        /// "web" matches "Web01". Null entries and option-filtered trees defer to
        /// FilterManager.Include.
        /// </summary>
        private bool Include(Connection connection)
        {
            if (!UseOptionFilter && connection != null)
            {
                if (!string.IsNullOrEmpty(CustomFilterString))
                {
                    string filter = FilterManager.ToCaseInsensitiveFilter(CustomFilterString);

                    if (FilterManager.ToCaseInsensitiveFilter(connection.Name).Contains(filter))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }

            return FilterManager.Include(connection);
        }

        /// <summary>
        /// Top-level calls resolve, and create, the group path from GroupMain. A group Connection
        /// only brands its node, and an entry is appended visible according to Include. Recursive
        /// calls append sub-connections under their parent entry, always visible, and skip group
        /// children. Rows of connections opened embedded get the connected icon.
        /// </summary>
        private void LoadConnectionInTreeNode(TreeIter root, TreeIter parent, Connection connection)
        {
            TreeStore store = ConnectionStore;

            TreeIter node;
            Pixbuf image = GetEntryImage(connection, connection.SmallImage.ToPixbuf());

            if (parent.Equals(TreeIter.Zero))
            {
                TreeIter nodeRoot = root;

                if (!String.IsNullOrEmpty(connection.GroupMain))
                {
                    nodeRoot = FindTreeNodeGroup(root, connection.GroupMain, AsGroup(connection));
                }

                if (connection.ConnectionType == ConnectionType.Group)
                {
                    return;
                }

                node = store.AppendValues(nodeRoot, image, connection.Name, connection, Include(connection));
            }
            else
            {
                if (connection.ConnectionType == ConnectionType.Group)
                {
                    return;
                }

                node = store.AppendValues(parent, image, connection.Name, connection, true);
            }

            if (Managers.OpenedConnectionManager.IsOpenedEmbedded(connection))
            {
                SetNodeConnected(node);
            }

            // Sub-connections are loaded recursively only when the option is on.
            if (OptionManager.Options.LoadSubConnectionInTreeView)
            {
                foreach (Connection subConn in connection.Children)
                {
                    LoadConnectionInTreeNode(root, node, subConn);
                }
            }
        }

        #region Events

        /// <summary>
        /// Runs before GTK's default handler, so setting RetVal stops the default selection and
        /// activation. A right press with several rows selected is swallowed so the context menu
        /// acts on the whole selection.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs arg)
        {
            if (arg.Event.Button == 3 && Selection.GetSelectedRows().Length > 1)
            {
                arg.RetVal = true;
                return;
            }

            if (arg.Event.Button == 1 && arg.Event.Type == EventType.TwoButtonPress)
            {
                // A row activation since the last key release means this double-click was already
                // handled, so it is swallowed and the flag cleared.
                if (reachActivateHandler)
                {
                    reachActivateHandler = false;
                    arg.RetVal = true;
                    return;
                }

                //Prevent activation if clicking on an unselected line's contents but outside of its bounds.
                if (GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out TreePath path))
                {
                    object tag = GetTagFromPath(path);
                    // Double-clicking a group or the sessions root toggles expansion instead of
                    // opening anything.
                    if (tag is StringTag || (tag as IntTag)?.Value == SESSION_ROOT_TAG)
                    {
                        ExpandCollapse(path);
                        return;
                    }

                    OnDoubleClick?.Invoke(this);
                    arg.RetVal = true;
                }
            }
            else if (!ShiftPressed && arg.Event.Button == 1 && arg.Event.Type == EventType.ButtonPress &&
                     Selection.GetSelectedRows().Length > 1)
            {
                GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out TreePath path);
                if (path != null && Selection.PathIsSelected(path))
                {
                    // Blocks every selection change so the multi-selection survives for a possible
                    // drag. The release handler or OnDragBegin restores the selection function.
                    Selection.SelectFunction = (selection, model, treePath, selected) => false;
                    isClickWaiting = true;
                }
            }
        }

        /// <summary>
        /// A right release always raises the right-click callback. A pending plain left click on a
        /// selected row then resolves: Control removes that row from the selection, and otherwise
        /// the selection is reduced to it.
        /// </summary>
        private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg)
        {
            if (arg.Event.Button == 3)
            {
                OnRightClick?.Invoke(this);
            }

            if (!ShiftPressed && isClickWaiting && arg.Event.Button == 1 && Selection.GetSelectedRows().Length > 1)
            {
                GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out TreePath path);
                Selection.SelectFunction = (selection, model, treePath, selected) => true;
                isClickWaiting = false;
                if (path != null && Selection.PathIsSelected(path))
                {
                    if (Kernel.UIService.ControlPressed)
                    {
                        Selection.UnselectPath(path);
                    }
                    else
                    {
                        Selection.UnselectAll();
                        Selection.SelectPath(path);
                    }
                }
            }
        }

        private void OnKeyReleased(object sender, KeyReleaseEventArgs arg)
        {
            reachActivateHandler = false;
        }

        /// <summary>
        /// Handles keyboard activation and default activation: groups and the sessions root toggle
        /// expansion, and other rows raise the double-click callback. The flag records the
        /// activation so the press handler can ignore a following double-click.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            reachActivateHandler = true;
            if (GetTagFromPath(args.Path) is StringTag || (GetTagFromPath(args.Path) as IntTag)?.Value == SESSION_ROOT_TAG)
            {
                ExpandCollapse(args.Path);
                return;
            }

            OnDoubleClick?.Invoke(this);
            args.RetVal = true;
        }

        /// <summary>
        /// Releases any pending click block, then cancels the drag when nothing is selected, when
        /// the first top-level row is selected, or when an option, security setting, data source
        /// setting or policy disables drag-and-drop.
        /// </summary>
        private void OnDragBegin(object sender, DragBeginArgs args)
        {
            Selection.SelectFunction = (selection, model, treePath, selected) => true;
            isClickWaiting = false;

            if (CurrentSelection.IsEmpty() || Selection.PathIsSelected(ConnectionModelFilter.GetPath(FirstVisibleItem)) ||
            OptionManager.Options.DisableDragAndDrop ||

                    !Managers.SecurityManager.CustomSecurity.AllowDragAndDrop || ConnectionManager.DataSourceSettings.DisableDragAndDrop
                        || PolicyManager.Policy.DisableDragAndDrop)
            {
                dragCancelled = true;
            }
            else
            {
                dragCancelled = false;
            }
        }

        /// <summary>
        /// Moves or copies the selected entries and groups onto the drop row's group, or onto the
        /// root when dropped on the first row or on empty space. Each check that fails shows its
        /// message and aborts without changes.
        /// </summary>
        private void OnDragDrop(object sender, DragDropArgs args)
        {
            if (!canDragDrop || dragCancelled)
            {
                return;
            }

            // Drops that offer the Ask action are ignored.
            if ((args.Context.Actions & DragAction.Ask) != 0)
            {
                return;
            }

            bool doCopy = args.Context.SelectedAction == DragAction.Copy;
            List<Connection> selectedConns = CurrentSelection.ToList();

            foreach (Connection selection in selectedConns)
            {
                if (ConnectionStateManager.IsCheckedOutByOtherUser(selection))
                {
                    Kernel.UIService.ShowErrorMessage(MsgResources.TheSelectionCannotBeMovedBecauseItContainsAnEntryWhichIsCheckedOutByAnotherUser);
                    return;
                }
            }

            Connection selectedDropConnection = null;
            GetDestRowAtPos(args.X, args.Y, out TreePath dropPath, out _);
            if (dropPath != null && ConnectionModelFilter.GetIter(out TreeIter dropNode, dropPath) && !dropNode.Equals(FirstVisibleItem))
            {
                selectedDropConnection = GetConnection(dropPath);
            }

            if (selectedDropConnection == null && !Managers.RootConnectionManager.CanAddInRoot)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.ShowAccessDeniedInRoot);
                return;
            }

            if (!Managers.SecurityManager.CanEdit(selectedConns.ToArray()).Result)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.ShowAccessDenied);
                return;
            }

            if (!Managers.SecurityManager.CanMove)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.ShowAccessDeniedMove);
                return;
            }

            if (OptionManager.Options.ConfirmOnDragAndDropMove && !doCopy && !Kernel.UIService.ShowConfirmationMessage(MsgResources.DoYouReallyWantToMoveThisSelection))
            {
                return;
            }

            BaseConnectionDataSource dataSource = Managers.PrivateConnectionManager.IsCurrent ? Managers.PrivateConnectionManager.PrivateDataSource : ConnectionManager.DataSource;

            // The move runs inside a data source batch closed in finally. Exceptions are only
            // logged, and the tree is refreshed either way.
            dataSource.BeginBatch();

            try
            {
                // Paths sorted by depth put parents before children. Entry rows supply Connections
                // and group rows supply group paths for the move.
                TreePath[] selectedPath = Selection.GetSelectedRows(out _).OrderBy(x => x.Depth).ToArray();
                GroupConnectionManager.MoveConnections(dataSource, this, selectedDropConnection == null ? string.Empty : selectedDropConnection.Group,
                                                            selectedPath.Select(GetTagFromPath).OfType<Connection>().ToArray(),
                                                            selectedPath.Where(IsGroupPath).Select(GetGroupNameFromPath).ToArray(),
                                                            2, doCopy);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
            finally
            {
                dataSource.EndBatch();
            }

            // After the reload the drop target is selected, or failing that the moved items, and
            // the new expansion state is saved.
            RefreshView(false);

            if (selectedDropConnection != null)
            {
                SelectConnection(selectedDropConnection);
            }
            else
            {
                SelectConnections(selectedConns.ToArray(), true);
            }

            SaveTreeState();
        }

        /// <summary>
        /// With several rows selected, only the main form's control states are refreshed; the
        /// selection-change callback fires for single or empty selections.
        /// </summary>
        private void OnTreeSelectionChanged(object sender, EventArgs args)
        {
            if (Selection.CountSelectedRows() > 1)
            {
                Managers.UIManager.FrmMain.SetControlStates();
                return;
            }

            OnSelectionChange?.Invoke(this);
        }

        #endregion Events

        #region Edit Events

        /// <summary>
        /// Applies the inline edit. Empty text or Escape cancels it. A group is renamed by path and
        /// an entry by name, and the tree is then forced to reload and the renamed item reselected.
        /// The finally block always detaches the editor handlers and ends the renaming state.
        /// </summary>
        private void OnEditingDone(object sender, EventArgs args)
        {
            Gtk.Entry entry = (Gtk.Entry)sender;
            bool success = false;

            try
            {
                string tempText = entry.Text;
                if (string.IsNullOrEmpty(tempText) || escapePressed)
                {
                    return;
                }

                // For a group
                if (connectionToRename.ConnectionType == ConnectionType.Group)
                {
                    // Trims outer backslashes, collapses repeated ones and keeps the parent path.
                    // For example, parent "A" with typed "\B\\C\" gives "B\C" and then "A\B\C".
                    // The same path as before ends the edit without saving.
                    string newGroup = tempText;
                    newGroup = newGroup.Trim('\\');

                    while (newGroup.Contains(@"\\"))
                    {
                        newGroup = newGroup.Replace(@"\\", @"\");
                    }

                    string currentPrefix = string.Empty;
                    if (!string.IsNullOrEmpty(connectionToRename.ParentGroupName))
                    {
                        currentPrefix = connectionToRename.ParentGroupName + @"\";
                    }

                    string previousGroup = connectionToRename.GroupMain;
                    string nextGroup = currentPrefix + newGroup;

                    if (previousGroup == nextGroup)
                    {
                        return;
                    }

                    Managers.ActionManager.RenameGroup(previousGroup, nextGroup, Guid.Empty);
                    connectionToRename.GroupMain = nextGroup;
                }
                else
                {
                    connectionToRename.Name = tempText;

                    // A sub-connection is saved through its parent entry.
                    if (connectionToRename.IsChild)
                    {
                        Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connectionToRename.Parent);
                    }
                    else
                    {
                        Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connectionToRename);
                    }
                }

                forceRefreshConnectionView = true;
                RefreshView(true);
                success = true;

                // The reload produced new group objects, so the group is looked up again by its
                // new path before it is reselected.
                if (connectionToRename.ConnectionType == ConnectionType.Group)
                {
                    connectionToRename = FindConnectionGroup(connectionToRename.GroupMain, false);
                }

                SelectConnection(connectionToRename);
            }
            finally
            {
                forceRefreshConnectionView = false;

                // On cancel or failure the editable flag is cleared on the first selected row, so
                // the row cannot be edited again until BeginRename.
                if (!success)
                {
                    TreePath selectedItem = Selection.GetSelectedRows()[0];
                    ConnectionModelFilter.GetIter(out TreeIter child, selectedItem);
                    ConnectionStore.SetValue(ConnectionModelFilter.ConvertIterToChildIter(child), CONN_TREE_COLUMN_EDITABLE, false);
                }
                escapePressed = false;

                entry.EditingDone -= OnEditingDone;
                entry.KeyPressEvent -= OnEditingCellKeyPressed;

                isRenaming = false;
            }
        }

        /// <summary>
        /// Handlers are attached to the editor widget created for this edit. OnEditingDone removes
        /// them, and the cast assumes the text renderer edits through a Gtk.Entry.
        /// </summary>
        private void OnEditStarted(object sender, EditingStartedArgs args)
        {
            isRenaming = true;
            ((Gtk.Entry)args.Editable).KeyPressEvent += OnEditingCellKeyPressed;
            args.Editable.EditingDone += OnEditingDone;
        }

        /// <summary>
        /// Connected before the entry's own handler, so the flag is set before Escape ends the edit
        /// and OnEditingDone reads it. Any other key clears it.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnEditingCellKeyPressed(object sender, KeyPressEventArgs arg)
        {
            escapePressed = (int)arg.Event.Key == 65307; // 65307 = ESC
        }

        #endregion Edit Events

        /// <summary>
        /// Expects a store iter; rows are marked connected only through the store.
        /// </summary>
        private void SetNodeConnected(TreeIter node)
        {
            ConnectionStore?.SetValue(node, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }

        void ITreeConnectionSource.ExpandAll() => ExpandAll();

        /// <summary>
        /// The GTK tree holds TreeIter rows, not ITreeListNode nodes; its groups are walked by the
        /// TreeIter overload.
        /// </summary>
        Connection[] ITreeConnectionSource.GetGroupConnections(ITreeListNode nodeParam, bool includeConnectionGroup) => throw new NotSupportedException();

        /// <summary>
        /// Used by drag-and-drop to pick the selected group rows and read their full group paths.
        /// </summary>
        private bool IsGroupPath(TreePath x) => GetTagFromPath(x) is StringTag;
        private string GetGroupNameFromPath(TreePath x) => (GetTagFromPath(x) as StringTag)?.Value;
    }
}
