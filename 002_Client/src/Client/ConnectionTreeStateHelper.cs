/*
 * Saves and restores which rows of a GTK connection tree are expanded and selected. ToKey turns
 * each row's column 2 value into a string key. SaveState writes the keys of expanded rows to the
 * options for the data source and repository, but only when no filter is applied, and keeps the
 * selected keys in memory. LoadState expands the tree and then collapses every keyed row whose key
 * was not saved. LoadSelectionState re-selects the saved keys only if the data source is still the
 * one recorded by the last LoadState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client
{
    public class ConnectionTreeStateHelper
    {
        /// <summary>
        /// Keys of the rows selected at the last SaveState; they are kept only in memory, never in
        /// the options.
        /// </summary>
        readonly List<string> selectedTags = new List<string>(0);
        /// <summary>
        /// Set only by LoadState; SaveState stores under this ID, so LoadState must run before the
        /// first save.
        /// </summary>
        Guid currentDataSourceId = Guid.Empty;
        /// <summary>
        /// TargetFlags.Widget limits drags to this same tree, using GTK's in-tree row target.
        /// </summary>
        readonly TargetEntry[] targets = new TargetEntry[]
        {
            new TargetEntry ("GTK_TREE_MODEL_RO", TargetFlags.Widget, 0)
        };
        public ConnectionTreeStateHelper(TreeView connectionTree)
        {
            this.ConnectionTree = connectionTree;
        }
        TreeView ConnectionTree { get; }
        /// <summary>
        /// Returns false and leaves the tree unchanged when no open nodes were saved for this data
        /// source and repository.
        /// </summary>
        public bool LoadState()
        {
            this.currentDataSourceId = ConnectionService.DataSource.ID;
            var openNodes = OptionManager.OptionExtension.GetOpenedNodes(this.currentDataSourceId, RepositoryManager.RepositoryID);
            if (openNodes.Length == 0)
            {
                return false;
            }

            this.ConnectionTree.ExpandAll();
            // Returning false from the callback keeps Foreach walking through every row.
            this.ConnectionTree.Model.Foreach((model, path, iter) =>
            {
                foreach (var row in this.ConnectionTree.Selection.GetSelectedRows())
                {
                    // A row stays expanded when its path string appears inside a selected row's
                    // path; for example, path 0:2 stays open while row 0:2:1 is selected.
                    if (row.ToString().Contains(path.ToString()))
                    {
                        return false;
                    }
                }
                // Rows without a key are never collapsed.
                var key = this.ToKey(iter);
                if (key != null && !openNodes.Contains(key))
                {
                    this.ConnectionTree.CollapseRow(path);
                }
                return false;
            });
            return true;
        }

        public bool LoadSelectionState()
        {
            // When the data source has changed since LoadState, nothing is selected, but the
            // method still returns true.
            var loadSelectedState = currentDataSourceId == ConnectionService.DataSource.ID;

            this.ConnectionTree.Model.Foreach((model, path, iter) =>
            {
                var key = this.ToKey(iter);
                if (loadSelectedState && key != null && selectedTags.Contains(key))
                {
                    // Expands the ancestors first so that the selected row is visible.
                    ConnectionTree.ExpandToPath(path);
                    ConnectionTree.Selection.SelectIter(iter);
                }
                return false;
            });
            return true;
        }

        public void SaveState()
        {
            // While a filter is active, the stored open nodes are left as they were; the selection
            // below is still captured.
            if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter))
            {
                var openedNodes = new List<string>();
                this.ConnectionTree.MapExpandedRows((view, path) =>
                {
                    if (this.ConnectionTree.Model.GetIter(out TreeIter node, path))
                    {
                        var key = this.ToKey(node);
                        if (key != null)
                        {
                            openedNodes.Add(key);
                        }
                    }
                });

                OptionManager.OptionExtension.SetOpenedNodes(this.currentDataSourceId, RepositoryManager.RepositoryID, openedNodes.ToArray(), new int[0]);
            }

            this.selectedTags.Clear();
            this.ConnectionTree.Selection.SelectedForeach((model, path, iter) =>
            {
                var key = this.ToKey(iter);
                if (key != null)
                {
                    this.selectedTags.Add(key);
                }
            });
        }

        public void EnableDragDrop()
        {
            this.ConnectionTree.EnableModelDragSource(ModifierType.Button1Mask, this.targets, DragAction.Copy | DragAction.Move);
            this.ConnectionTree.EnableModelDragDest(this.targets, DragAction.Copy | DragAction.Move);
        }

        /// <summary>
        /// Walks up to the top-level ancestor and returns its IntTag value, or -1 when that value
        /// is not an IntTag.
        /// </summary>
        int GetRootNodeTag(TreeIter node)
        {
            var parent = node;
            while (this.ConnectionTree.Model.IterParent(out TreeIter iter, parent))
            {
                parent = iter;
            }
            if (!parent.Equals(TreeIter.Zero))
            {
                if (this.ConnectionTree.Model.GetValue(parent, 2) is IntTag typed)
                {
                    return typed.Value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Examples: a StringTag Web under a root whose IntTag is 3 gives 3Web, or -1Web when the
        /// root has no IntTag; IntTag 7 gives 7; a Connection gives its ID; any other value gives
        /// null.
        /// </summary>
        string ToKey(TreeIter node)
        {
            object value = this.ConnectionTree.Model.GetValue(node, 2);
            if (value == null) return null;

            switch (value)
            {
                case StringTag typed:
                    var rootId = this.GetRootNodeTag(node);
                    return rootId + typed.Value;
                case IntTag typed:
                    return typed.Value.ToString();
                default:
                    if (value is Connection connection)
                    {
                        return connection.ID.ToString();
                    }
                    else
                    {
                        return null;
                    }
            }
        }
    }
}
