/*
 * A modal dialog that shows the favorite folders from FavoriteManager as a tree under one
 * Favorites root and reports the name of the chosen folder. Load adds the root to the TreeStore
 * behind the ConnectionTreeView's filter model. It then takes each named folder, sorted by name
 * ignoring case, and builds one node per backslash-separated segment of its name. Nodes that
 * already exist are reused through groupNodes, and the folder object is stored on the last node of
 * its path. CurrentCustomFolder reads that object back from the selected row, and OK is enabled
 * while the selection is not a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Builder = Gtk.Builder;
using Action = System.Action;

namespace Client.Windows.Select
{
    public class SelectFavoriteFolderWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indices in the folder store. The AppendValues calls here put the icon at 0, the
        /// label at 1, the folder object at 2 and a flag at 3.
        /// </summary>
        private const int CONNECTIONSTORE_COLUMN_NAME = 1;
        private const int CONNECTIONSTORE_COLUMN_VALUE = 2;

        [Builder.Object] private readonly Button butOk;

        private readonly Connection[] connections;
        /// <summary>
        /// Cache of name-to-node maps, shared by every lookup, so a path segment created once is
        /// found again rather than appended twice.
        /// </summary>
        private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();
        private readonly ConnectionTreeView treeFolders;

        public SelectFavoriteFolderWindow()
            : this(BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectFavoriteFolderWindow.cs"))
        {
        }

        private SelectFavoriteFolderWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.treeFolders = new ConnectionTreeView(builder.GetRawOwnedObject("treeFolders"));

            this.treeFolders.OnDoubleClick += this.OnDoubleClick;
            this.treeFolders.OnSelectionChange += this.OnSelectionChange;

            this.Load();
        }

        public string CurrentCustomFolder
        {
            get
            {
                // Returns an empty string when nothing is selected or when the selected row is the
                // first top-level row, the Favorites root.
                var paths = this.treeFolders.Selection.GetSelectedRows(out var model);
                model.GetIterFirst(out var first);
                if (paths.Length == 0 || !model.GetIter(out var current, paths[0]) || first.Equals(current))
                {
                    return string.Empty;
                }

                // Null when the row's value is not an ICustomConnectionFolder.
                return (model.GetValue(current, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder)?.Name ;
            }
        }
        


        /// <summary>
        /// The real store sits under the tree's filter model; this is null if the model is not a
        /// TreeModelFilter over a TreeStore.
        /// </summary>
        private TreeStore FoldersStore => (this.treeFolders.Model as TreeModelFilter)?.ChildModel as TreeStore;
        private TreeIter SessionsRoot { get; set; }

        private void Load()
        {
            // The Favorites root carries a null folder value, which is why CurrentCustomFolder
            // handles it as a special case.
            var sessions = this.FoldersStore.AppendValues(ImageResources.NavFavoritesSmall.ToPixbuf(), Daldevel.RemoteDesktopManager.Properties.UIResources.mnuFavorites, null, true);

            this.SessionsRoot = sessions;

            try
            {
                var customFolders = FavoriteManager.Folders;
                var customFolderTree = new List<(ICustomConnectionFolder customFolder, TreeIter iter)>();

                foreach (var customFolder in customFolders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                {
                    // Folders without a name are skipped, so none of them reaches
                    // CreateGroupCustomFolder.
                    if (!string.IsNullOrEmpty(customFolder.Name))
                    {
                        var customFolderIter = this.CreateGroupCustomFolder(this.SessionsRoot, customFolder);
                        customFolderTree.Add((customFolder, customFolderIter));
                    }
                }
            }
            finally
            {
                // Runs even if reading the folders throws, so the dialog is still shown with the
                // root row expanded.
                this.ShowAll();
                this.treeFolders.ExpandToPath(new TreePath("0"));
            }
        }

        private TreeIter CreateGroupCustomFolder(TreeIter root, ICustomConnectionFolder folder)
        {
            if (string.IsNullOrEmpty(folder.Name))
            {
                // An unnamed folder maps to the root itself, and no node is created.
                return root;
            }

            return this.FindTreeNodeCustomFolder(root, folder.Name, folder);
        }

        private TreeIter FindTreeNodeCustomFolder(TreeIter treeNode, string groupName, ICustomConnectionFolder folder)
        {
            if (treeNode.Equals(TreeIter.Zero))
            {
                return TreeIter.Zero;
            }

            // An empty name is filed under "(Default)".
            if (string.IsNullOrEmpty(groupName))
            {
                groupName = "(Default)";
            }

            // A trailing separator is dropped, so "Work\" and "Work" name the same node.
            groupName = groupName.TrimEnd('\\');

            var dicGroups = this.GetGroupsDictionary(treeNode);

            // A shortcut: a full name already cached under this node's key is returned without
            // walking the segments.
            if (dicGroups.ContainsKey(groupName))
            {
                return dicGroups[groupName];
            }

            // Builds the path one segment at a time. For example, "Work\Servers" first resolves
            // "Work" under the root, then resolves "Work\Servers" under the Work node, which is
            // labeled "Servers".
            var groups = groupName.Split('\\');
            var newGroup = string.Empty;
            foreach (var g in groups)
            {
                if (!string.IsNullOrEmpty(newGroup))
                {
                    newGroup += @"\" + g;
                }
                else
                {
                    newGroup = g;
                }

                treeNode = this.FindTreeNodeSubGroupCustomFolder(treeNode, newGroup, g, folder);
            }

            // The final node's value column is overwritten with this folder, so it points to this
            // folder even if it was created as an intermediate node of another path.
            FoldersStore.SetValue(treeNode, CONNECTIONSTORE_COLUMN_VALUE, folder);
            return treeNode;
        }

        private TreeIter FindTreeNodeSubGroupCustomFolder(TreeIter root, string groupName, string text, ICustomConnectionFolder folder)
        {
            var newGroup = groupName;

            var dicGroups = this.GetGroupsDictionary(root);

            if (dicGroups.ContainsKey(newGroup))
            {
                return dicGroups[newGroup];
            }

            // New nodes get the group icon, the last path segment as their label, and the folder
            // as their value.
            var subSubManagerIter = this.FoldersStore.AppendValues(root, ImageResources.GroupFolderSmall.ToPixbuf(), this.TrimGroup(groupName), folder, true);

            if (!dicGroups.ContainsKey(groupName))
            {
                dicGroups.Add(newGroup, subSubManagerIter);
            }

            return subSubManagerIter;
        }

        /// <summary>
        /// Returns the name-to-node map for a key taken from the given node's parent lookup. An
        /// empty map is created the first time a key is seen, and later calls with that key see the
        /// entries added earlier.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeIter)
        {
            var parentIter = treeIter;

            this.FoldersStore.IterParent(out var parent, parentIter);
            if (!parent.Equals(null))
            {
                parentIter = parent;
            }

            if (!this.groupNodes.ContainsKey(parentIter))
            {
                this.groupNodes.Add(parentIter, new Dictionary<string, TreeIter>());
            }

            return this.groupNodes[parentIter];
        }

        private string TrimGroup(string groupName)
        {
            // For example, "Work\Servers" gives "Servers"; a name with no separator is returned
            // whole.
            var groups = groupName.Split('\\');

            return groups[groups.Length - 1];
        }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            this.treeFolders.CollapseAll();
        }

        private void OnDoubleClick(IConnectionSource source)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }

        private void OnExpandAll(object sender, EventArgs args)
        {
            this.treeFolders.ExpandAll();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            // OK is disabled while a group row is selected.
            this.butOk.Sensitive = !this.treeFolders.IsGroupSelected;
        }
    }
}
