/*
 * Lets the user pick one Keeper record from a vault, shown as a tree of folders and records. On
 * opening, the constructor fetches the accounts again with the given email and password and builds
 * the tree. Each change to the search text rebuilds the tree from the records whose titles match.
 * BuildTree builds KeeperNode objects from the vault's root folder, recursing through subfolders,
 * and then copies them into the TreeStore: column 0 holds the name and column 1 the node. Choosing
 * a row that matches a record stores that record in KeeperRecordCredentials and closes the dialog
 * with Ok.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using KeeperSecurity.Vault;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Image = Daldevel.Drawing.Image;
using KeeperRecord = Daldevel.RemoteDesktopManager.Business.KeeperRecord;

namespace Client.Windows.Select
{
    public class SelectKeeperCredentialsWindow : BaseModalDialog
    {
        /// <summary>
        /// A tree node that wraps either one record or one folder. Uid comes from the record's or
        /// the folder's UID, and that value is how a selected row is matched back to a record.
        /// </summary>
        private class KeeperNode
        {
            private readonly bool isFolder;
            private readonly List<KeeperNode> children = new List<KeeperNode>();
            private readonly string name;

            public KeeperNode(KeeperRecord record)
            {
                this.Record = record;
                this.name = record.Title;
                this.Uid = record.Uid;
                this.isFolder = false;
            }
            public KeeperNode(FolderNode folder)
            {
                this.Folder = folder;
                // Shared folders get a label suffix, so their display name is not the same as the
                // raw folder name.
                this.name = folder.FolderType == FolderType.SharedFolder
                    ? folder.Name + " " + UIResources.lblKeeperShared
                    : folder.Name;
                this.Uid = folder.FolderUid;
                this.isFolder = true;
            }

            public KeeperRecord Record { get; }
            public FolderNode Folder { get; }
            public string Name => this.name;
            public Image Image => this.isFolder ? ImageResources.GroupFolderSmall : ImageResources.CredentialKeeperSmall;
            /// <summary>
            /// A new array is made on each access, so callers cannot change the list of children.
            /// </summary>
            public KeeperNode[] Children => this.children.ToArray();
            public bool Leaf => this.children.Count == 0;
            public int Count => this.children.Count;
            public string Uid { get; private set; }

            /// <summary>
            /// A child is refused when a sibling already has the same display name, so two records
            /// with the same title in one folder show as one row.
            /// </summary>
            public void AddChildren(KeeperNode child)
            {
                if (this.children.All(c => c.Name != child.Name))
                    this.children.Add(child);
            }

            public KeeperNode CheckForFolder(string name)
            {
                KeeperNode n = null;
                if (this.name == name) return this;

                foreach (var child in this.children)
                {
                    if (child.Leaf) continue;

                    n = this.Children.FirstOrDefault(f => f.Name == name);
                    if (n != null) break;

                    n = child.CheckForFolder(name);
                    if (n != null) break;
                }
                return n;
            }
        }

        [Builder.Object] private Button butClear;
        [Builder.Object] private Button butOk;
        [Builder.Object] private Button butCollapseAll;
        [Builder.Object] private Button butExpandAll;
        [Builder.Object] private Entry txtSearch;
        [Builder.Object] private Gtk.Image imgHeader;
        [Builder.Object] private Label lblHeader;
        [Builder.Object] private TreeView tvCredTree;
        [Builder.Object] private TreeStore tsCredentials;
        private readonly string email;
        private readonly string password;

        private FolderNode[] folders;
        private KeeperRecord[] records;
        private string searchString;
        private TreePath selectedCredPath;
        private VaultOnline vault;

        /// <summary>
        /// The records and vault passed in are kept only as a fallback, because RefreshList fetches
        /// them again at once.
        /// </summary>
        public SelectKeeperCredentialsWindow(VaultOnline vault, KeeperRecord[] records, string email, string password)
            : this(vault, records, email, password, BuilderHelper.CreateBuilder()) { }

        private SelectKeeperCredentialsWindow(VaultOnline vault, KeeperRecord[] records, string email, string password, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {

            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.vault = vault;
            this.records = records;
            this.password = password;
            this.email = email;
            this.lblHeader.Text = BusinessResources.CredentialResolverConnectionType_KeeperEnterprise;
            this.RefreshList();
        }

        public KeeperRecord KeeperRecordCredentials { get; set; }

        /// <summary>
        /// Each assignment rebuilds the whole tree.
        /// </summary>
        private string SearchString
        {
            get => this.searchString;
            set
            {
                this.searchString = value;
                this.BuildTree();
            }
        }

        /// <summary>
        /// The match is a case-insensitive substring test on the title; for example "mail" matches
        /// "Gmail Work". An empty search returns a copy of all records.
        /// </summary>
        private KeeperRecord[] FilterListBySearchResult()
        {
            if (!string.IsNullOrEmpty(this.SearchString))
            {
                var filteredList = new List<KeeperRecord>();

                foreach (var rec in records)
                {
                    if (rec.Title.ToLower().Contains(this.SearchString.ToLower()))
                    {
                        filteredList.Add(rec);
                    }
                }

                return filteredList.ToArray();
            }
            
            return this.records.ToArray();
        }

        /// <summary>
        /// Subfolders are loaded depth first, and each one is filled before it is attached. Folders
        /// stay in the tree even when no filtered record lies under them. Records are attached by
        /// exact equality of their folder's UID, not through AreMatchingIDs.
        /// </summary>
        private void LoadFolderNode(KeeperNode parentNode, KeeperRecord[] records)
        {
            if (this.folders == null)
                return;

            var parentID = parentNode.Uid;
            // Folders with an empty UID are left out, because a folder whose UID and parent UID
            // are both empty would otherwise match itself and recurse without end.
            var subFolders = this.folders.Where(x => this.AreMatchingIDs(x.ParentUid, parentID) && !string.IsNullOrEmpty(x.FolderUid)).ToArray();

            foreach (var subFolder in subFolders)
            {
                var node = new KeeperNode(subFolder);

                this.LoadFolderNode(node, records);
                parentNode.AddChildren(node);
            }

            var subRecords = records.Where(r => r.Folder.FolderUid == parentNode.Uid);

            foreach (var subRecord in subRecords)
            {
                var node = new KeeperNode(subRecord);

                parentNode.AddChildren(node);
            }
        }

        /// <summary>
        /// Folder rows do not close the dialog; only a row whose Uid matches a record does. Row
        /// activation uses the same path.
        /// </summary>
        private void SelectAndClose(object sender, System.EventArgs e)
        {
            if (this.SelectKeeperRecord())
            {
                this.Respond(ResponseType.Ok);
                this.Hide();
            }
        }

        private void SelectAndClose(object sender, RowActivatedArgs e)
        {
            this.SelectAndClose(sender, System.EventArgs.Empty);
        }

        private void OnSearchChanged(object sender, System.EventArgs args)
        {
            this.SearchString = this.txtSearch.Text;
        }

        private bool SelectKeeperRecord()
        {
            // Column 1 holds the KeeperNode. A folder's Uid is not found among the records, so
            // false is returned.
            this.tvCredTree.Selection.GetSelected(out var model, out var iter);
            var node = (KeeperNode)model.GetValue(iter, 1);
            var rec = this.records.FirstOrDefault(k => k.Uid == node.Uid);

            if (rec == null)
                return false;

            this.KeeperRecordCredentials = rec;
            
            return true;
        }

        private void RefreshList()
        {
            try
            {
                (this.vault, this.records) = KeeperManager.GetAccounts(this.email, this.password);
                this.folders = this.vault.Folders.ToArray();
            }
            catch (System.Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }

            // BuildTree sets selectedCredPath to the root row, so after a load the root is
            // expanded and selected.
            if (this.records != null)
            {
                this.BuildTree();
                this.tvCredTree.ExpandToPath(this.selectedCredPath);
                this.tvCredTree.Selection.SelectPath(this.selectedCredPath);
            }
            else
            {
                UIService.ShowErrorMessage(MsgResources.ConnectionFailed);
            }
        }

        /// <summary>
        /// OK is enabled only while the selected row is a record; selecting a folder disables it.
        /// </summary>
        private void SelectedNodeChanged(object sender, System.EventArgs args)
        {
            if (this.tvCredTree.Selection.CountSelectedRows() <= 0)
                return;

            this.tvCredTree.Selection.GetSelected(out var model, out var iter);
            var node = model.GetValue(iter, 1) as KeeperNode;

            var key = this.records.FirstOrDefault(k => k.Uid == node?.Uid);

            this.butOk.Sensitive = key != null;
        }

        /// <summary>
        /// null and the empty string count as the same ID, so folders whose parent UID is empty
        /// attach under a root whose UID is empty.
        /// </summary>
        private bool AreMatchingIDs(string id1, string id2)
        {
            return string.Equals(id1, id2) || (string.IsNullOrEmpty(id1) && string.IsNullOrEmpty(id2));
        }

        /// <summary>
        /// Folders are read from the vault again on each build. The store is cleared before the
        /// root row is added as the single top-level row.
        /// </summary>
        private void BuildTree()
        {
            var filteredRecords = this.FilterListBySearchResult();
            this.folders = this.vault.Folders.ToArray();
            var root = new KeeperNode(this.vault.RootFolder);
            
            this.LoadFolderNode(root, filteredRecords);
            this.tsCredentials.Clear();

            var iter = this.tsCredentials.AppendValues(root.Name, root);

            this.selectedCredPath = this.tsCredentials.GetPath(iter);

            this.AddChildNodes(root.Children, iter);
        }

        private void AddChildNodes(KeeperNode[] children, TreeIter parentIter)
        {
            foreach (var child in children)
            {
                var iter = this.tsCredentials.AppendValues(parentIter, child.Name, child);

                if (child.Children.Length > 0)
                    this.AddChildNodes(child.Children, iter);
            }
        }

        public void Cancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        /// <summary>
        /// One handler serves both buttons and tells them apart by widget name; any sender other
        /// than the expand button collapses the tree.
        /// </summary>
        private void OnCollapseExpandAll(object sender, System.EventArgs args)
        {
            if (((Widget)sender).Name == this.butExpandAll.Name)
            {
                this.tvCredTree.ExpandAll();
                return;
            }

            this.tvCredTree.CollapseAll();
        }
    }
}
