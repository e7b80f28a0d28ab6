/*
 * Modal dialog that reads the entries of a Password Safe database file and shows them in a tree
 * under a root row named after the file, with one branch per group level. It exposes the selected
 * entry's uuid and name, and the reader it used. The constructor clicks refresh, so OnRefresh
 * creates a new reader and loads the entries before the first RefreshTree. A search change
 * rebuilds the tree from the entries already loaded, filtering by entry title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows.Select
{
    public class SelectPasswordSafeEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        /// <summary>
        /// Entry rows store their key here; root and group rows store null, so PasswordSafeUuid is
        /// empty or null for them.
        /// </summary>
        private const int MODEL_COLUMN_UUID = 2;

        #region Variables

        [Builder.Object] private readonly SearchEntry txtSearch = null;
        [Builder.Object] private readonly TreeView treePasswordSafe = null;
        [Builder.Object] private readonly TreeStore storePasswordSafe = null;
        [Builder.Object] private readonly Button butOk = null;
        [Builder.Object] private readonly Button butRefresh = null;

        private readonly string database;
        /// <summary>
        /// Key is the entry uuid; Value is the group path and title joined by backslashes.
        /// </summary>
        private KeyValuePair<string, string>[] itemKeyValuePairs;

        #endregion

        public SelectPasswordSafeEntryWindow(string database) : this(database, BuilderHelper.CreateBuilder())
        {
        }

        private SelectPasswordSafeEntryWindow(string database, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.database = database;

            butRefresh.Click();
        }

        /// <summary>
        /// Replaced on every refresh; callers read it together with PasswordSafeUuid.
        /// </summary>
        public PasswordSafeReader PasswordSafeReader { get; private set; }

        public string PasswordSafeUuid
        {
            get
            {
                // Empty string when nothing is selected, and null for group or root rows.
                return !treePasswordSafe.Selection.GetSelected(out var model, out var iter) ? string.Empty : (string)model.GetValue(iter, MODEL_COLUMN_UUID);
            }
        }

        public string PasswordSafeName
        {
            get
            {
                return !treePasswordSafe.Selection.GetSelected(out var model, out var iter) ? string.Empty : (string)model.GetValue(iter, MODEL_COLUMN_NAME);
            }
        }

        #region Methods

        private void RefreshTree()
        {
            storePasswordSafe.Clear();

            TreeIter rootNode = storePasswordSafe.AppendValues(System.IO.Path.GetFileNameWithoutExtension(database), ImageResources.GroupFolderSmall.ToPixbuf(), null);

            if (itemKeyValuePairs == null || itemKeyValuePairs.Length == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, string> item in itemKeyValuePairs)
            {
                // The reader separates the group's levels and the title with backslashes.
                string name = item.Value.Substring(item.Value.LastIndexOf('\\') + 1);
                // For example, "Work\Servers\db" gives name "db" and directory "Work\Servers\".
                // With no backslash, LastIndexOf returns -1, so the whole value becomes the name,
                // the directory is empty, and the entry goes directly under the root.
                string directory = item.Value.Substring(0, item.Value.Length - name.Length);
                string uuid = item.Key;

                // Only the title is matched. Group rows are created lazily per matching entry, so
                // groups with no matching entries do not appear.
                if (!name.ToUpper().Contains(txtSearch.Text.ToUpper()))
                {
                    continue;
                }

                storePasswordSafe.AppendValues(GetEntryNode(directory, rootNode), name, ImageResources.RibbonCredentialsSmall.ToPixbuf(), uuid);
            }

            treePasswordSafe.ExpandAll();
        }

        /// <summary>
        /// Walks down from the root one group level at a time. At each level it reuses the first
        /// child whose name equals that level exactly (case-sensitive), or appends a new group row.
        /// It returns the deepest row, which becomes the parent of the entry.
        /// </summary>
        private TreeIter GetEntryNode(string directory, TreeIter rootNode)
        {
            // RemoveEmptyEntries drops the empty piece left by the trailing backslash, and an
            // empty directory yields no levels, so the root is returned.
            Queue<string> nodes = new Queue<string>(directory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

            TreeIter currentNode = rootNode;

            foreach (string node in nodes)
            {
                // A row with no children cannot hold a match, so the new group row is appended
                // without searching.
                if (!storePasswordSafe.IterHasChild(currentNode))
                {
                    currentNode = storePasswordSafe.AppendValues(currentNode, node, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                    continue;
                }

                storePasswordSafe.IterChildren(out TreeIter childNode, currentNode);

                bool foundParent;
                do
                {
                    // A null name is compared as an empty string.
                    foundParent = (storePasswordSafe.GetValue(childNode, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty).Equals(node);
                } while (!foundParent && storePasswordSafe.IterNext(ref childNode));

                if (foundParent)
                {
                    currentNode = childNode;
                }
                else
                {
                    currentNode = storePasswordSafe.AppendValues(currentNode, node, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                }
            }

            return currentNode;
        }

        #endregion

        #region Events

        private void OnRefresh(object sender, EventArgs args)
        {
            PasswordSafeReader = new PasswordSafeReader(database);
            itemKeyValuePairs = PasswordSafeReader.GetEntries();

            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // OK is enabled only for entry rows, because root and group rows have no uuid.
            butOk.Sensitive = !string.IsNullOrEmpty(PasswordSafeUuid);
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }

        #endregion
    }
}
