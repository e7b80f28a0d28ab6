/*
 * Shows TeamPass items grouped by folder under a root row named after the user, and returns the
 * item the user picks. Refresh writes the host and API key into TeamPassHelper's static settings,
 * then fetches the user's folders. Every rebuild, including each search change, asks
 * TeamPassHelper for the items of every folder and waits on each call. Folders with no matching
 * items are left out.
 */
using Gtk;
using System;
using System.Linq;
using System.Threading.Tasks;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using TeamPassManagement;

namespace Client.Windows.Select
{
    public class SelectTeamPassEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ITEM = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeTeamPass;
        [Builder.Object] private readonly TreeStore storeTeamPass;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly string host;
        private readonly string apiKey;
        private readonly string username;
        /// <summary>
        /// Folders from the last refresh; RefreshTree reads these but fetches each folder's items
        /// again.
        /// </summary>
        private TeamPassFolder[] entries;

        public SelectTeamPassEntryWindow(string host, string apiKey, string username)
            : this(host, apiKey, username, BuilderHelper.CreateBuilder())
        {
        }

        private SelectTeamPassEntryWindow(string host, string apiKey, string username, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.host = host;
            this.apiKey = apiKey;
            this.username = username;
            
            this.butRefresh.Click();
        }

        public TeamPassItem SelectedTeamPassItem
        {
            get
            {
                if (!treeTeamPass.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                // The root row holds null, so the cast gives null there, as it does for any row
                // object that is not a TeamPassItem.
                return model.GetValue(iter, MODEL_COLUMN_ITEM) as TeamPassItem;
            }
        }
        
        private void RefreshTree()
        {
            // Before the first refresh succeeds, nothing is fetched and the store is left
            // untouched.
            if (entries == null)
            {
                return;
            }

            storeTeamPass.Clear();
            var rootItem = storeTeamPass.AppendValues(this.username, ImageResources.GroupFolderSmall.ToPixbuf(), null);
            
            foreach (var folder in entries)
            {
                // The `.Result` blocks until TeamPassHelper returns, once per folder on every
                // rebuild. Labels are matched by case-insensitive substring, so an empty search
                // keeps every item.
                var items = Task.Run(() => TeamPassHelper.GetItemsInFolder(folder.ID)).Result
                                .Where(item => item.Label.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty))
                                .ToArray();

                // Folders whose items all fail the search get no row at all.
                if (items.Length == 0)
                {
                    continue;
                }
                
                // Folder rows carry the TeamPassFolder object, while item rows below carry each
                // TeamPassItem.
                var folderItem = storeTeamPass.AppendValues(rootItem, folder.Title, ImageResources.GroupFolderSmall.ToPixbuf(), folder);
                foreach (var item in items)
                {
                    storeTeamPass.AppendValues(folderItem, item.Label, ImageResources.CredentialTeampassSmall.ToPixbuf(), item);
                }
            }

            treeTeamPass.ExpandAll();
        }
        
        private void OnRefresh(object sender, EventArgs args)
        {
            // These are static settings on TeamPassHelper, and they must be set before GetFolders
            // and the later GetItemsInFolder calls, which rely on them.
            TeamPassHelper.Uri = host;
            TeamPassHelper.ApiKey = apiKey;
            entries = Task.Run(() => (TeamPassHelper.GetFolders(username))).Result.ToArray();
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        } 

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedTeamPassItem != null;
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
