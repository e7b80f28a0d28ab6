/*
 * Shows Secret Server entries as a folder tree under a root row named after the connection's user,
 * and returns the entry the user picks. Refresh fetches all entries once through the reader's
 * proxy and caches them. Each search change rebuilds the whole store from that cache, keeping only
 * names that match. Folder rows are created on demand from each entry's slash-separated folder
 * path.
 */
using Gtk;
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows.Select
{
    public class SelectSecretServerEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ITEM = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeSecretServer;
        [Builder.Object] private readonly TreeStore storeSecretServer;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly CredentialsConnection credentialConnection;
        private readonly SecretServerReader secretServerReader;
        /// <summary>
        /// Cached result of the last refresh; search changes rebuild from this cache without
        /// fetching again.
        /// </summary>
        private SecretServerEntry[] entries;

        public SelectSecretServerEntryWindow(CredentialsConnection credential, SecretServerReader reader)
            : this(credential, reader, BuilderHelper.CreateBuilder())
        {
        }

        private SelectSecretServerEntryWindow(CredentialsConnection credential, SecretServerReader reader ,Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.credentialConnection = credential;
            this.secretServerReader = reader;

            this.butRefresh.Click();
        }
        
        public SecretServerEntry SelectedSecretServerEntry
        {
            get
            {
                if (!treeSecretServer.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                return model.GetValue(iter, MODEL_COLUMN_ITEM) as SecretServerEntry;
            }
        }
        
        /// <summary>
        /// Rebuilds the whole tree from scratch. The root row and the folder rows have a null item,
        /// so selecting them leaves OK disabled.
        /// </summary>
        private void RefreshTree(string currentGroup = null)
        {
            storeSecretServer.Clear();
            var rootNode = this.storeSecretServer.AppendValues(this.credentialConnection.SecretServerUsername, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            // With no cached entries, only the root row is shown and the tree is not expanded.
            if (entries == null || entries.Length == 0)
            {
                return;
            }

            foreach (var item in entries)
            {
                // Case-insensitive substring match on the secret name; an empty search keeps every
                // entry.
                if (item.SecretName.ToUpper().Contains(this.txtSearch.Text.ToUpper()))
                {
                    var rootItem = GetEntryNode(item, rootNode);
                    storeSecretServer.AppendValues(rootItem, item.SecretName, ImageResources.RibbonCredentialsSmall.ToPixbuf(), item);
                }
            }

            treeSecretServer.ExpandAll();
        }

        /// <summary>
        /// Walks the entry's folder path from rootNode, reusing a child with the same name or
        /// appending a new folder row at each level, and returns the deepest node. For example,
        /// "/IT/Servers/" splits to IT then Servers, and an empty path returns rootNode itself.
        /// </summary>
        private TreeIter GetEntryNode(SecretServerEntry entry, TreeIter rootNode)
        {
            var folderNames = new Queue<string>(entry.FolderName.Split(new []{ '/' },StringSplitOptions.RemoveEmptyEntries));
            var currentNode = rootNode;

			while (folderNames.Count > 0)
			{
				var nameFolder = folderNames.Dequeue();

				// A node with no children cannot contain the folder, so it is appended straight
				// away.
				if (!this.storeSecretServer.IterHasChild(currentNode))
				{
                    currentNode = this.storeSecretServer.AppendValues(currentNode, nameFolder, ImageResources.GroupFolderSmall.ToPixbuf(), null);
				}
				else
				{
					// Scans siblings in order until one has exactly this name. The comparison is
					// case-sensitive, so "it" and "IT" become separate folders.
					this.storeSecretServer.IterChildren(out var childNode, currentNode);
					bool isFind;
					do
					{
						var currentNodeName = this.storeSecretServer.GetValue(childNode, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty;
						isFind = currentNodeName.Equals(nameFolder);

					} while (!isFind && this.storeSecretServer.IterNext(ref childNode));

					if (isFind)
					{
						currentNode = childNode;
					}
					else
					{
                        currentNode = this.storeSecretServer.AppendValues(currentNode, nameFolder, ImageResources.GroupFolderSmall.ToPixbuf(), null);
					}
				}
            }

			return currentNode;
        }
        
        private void OnRefresh(object sender, EventArgs args)
        {
            // Entries are fetched only here; OnSearchChange reuses this array.
            entries = secretServerReader.Proxy.GetEntries();
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        } 

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // Folder and root rows hold null in the item column, so only secret rows enable OK.
            this.butOk.Sensitive = this.SelectedSecretServerEntry != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }
    }
}
