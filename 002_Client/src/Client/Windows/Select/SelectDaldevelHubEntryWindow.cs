/*
 * Lets the user pick a Hub credential or data entry from one vault of a given host and user, and
 * returns it as a Connection. The constructor binds the builder's widgets, wraps the entry tree in
 * a ConnectionTreeView and then fires the refresh button. The refresh handler clears the store,
 * then fetches and filters the vault's connections and loads them into that view. Searching pushes
 * the text into the view's filter. OK is enabled only while the selected row holds a Connection,
 * and a double click or row activation presses OK only in that state.
 */
using System;
using System.Linq;

using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Client.Windows.Select
{
    public class SelectDaldevelHubEntryWindow : BaseModalDialog
    {
        private const int NAME_COL_INDEX = 1;
        /// <summary>
        /// Model column holding the Connection object that SelectedEntry reads.
        /// </summary>
        private const int OBJECT_COL_INDEX = 2;

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        [Builder.Object] private readonly Label lblTitle;

        [Builder.Object] private readonly SearchEntry txtSearch;

        [Builder.Object] private readonly TreeStore storeEntry;

        [Builder.Object] private readonly TreeModelFilter storeFilter;

        [Builder.Object] private readonly TreeView tvEntries;

        private readonly string host;

        private readonly Vault hubVault;
        private readonly string username;
        private readonly ConnectionTreeView tvConnectionTree;

        private TreeIter rootIter;

        public SelectDaldevelHubEntryWindow(string host, string username, Vault hubVault) : this(host, username, hubVault, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectDaldevelHubEntryWindow.cs"))
        { }

        private SelectDaldevelHubEntryWindow(string host, string username, Vault hubVault, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run before tvEntries is used below, because Autoconnect fills the
            // Builder.Object fields and connects the handlers.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            tvConnectionTree = new ConnectionTreeView(tvEntries.OwnedHandle)
            {
                UseOptionFilter = false
            };


            this.hubVault = hubVault;
            this.host = host;
            this.username = username;

            lblTitle.Text = BusinessResources.CredentialResolverConnectionType_Hub;
            // Fired last because the refresh handler reads hubVault, host and username, which must
            // already be set.
            butRefresh.Click();
        }

        public Connection SelectedEntry
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                // Null when nothing is selected or when the selected row's object column is not a
                // Connection.
                return tvEntries.Selection.GetSelected(out model, out iter)
                    ? model.GetValue(iter, OBJECT_COL_INDEX) as Connection
                    : null;
            }
        }

        /// <summary>
        /// Maps the two known entry definition keys to small icons; a null key or any other key
        /// yields null.
        /// </summary>
        private Daldevel.Drawing.Image GetImage(string entryDefinitionKey)
        {
            Daldevel.Drawing.Image image = null;

            if (entryDefinitionKey != null)
            {
                switch (entryDefinitionKey)
                {
                    case "!WebLogin":
                        image = ImageResources.DataEntryWebSmall;
                        break;
                    case "!Credentials":
                        image = ImageResources.CredentialDefaultSmall;
                        break;
                }
            }
            
            return image;
        }

        private void LoadItems(Guid vaultId)
        {
            var connections = DaldevelHubCredentialManager.GetConnections(host, username, vaultId);

            // A null or empty result stops here and leaves the store that the refresh handler just
            // cleared empty.
            if (connections == null || connections.Count < 1) return;

            // Keeps only Hub-typed credentials, data entries that have the Hub type, and every
            // group, so folders remain to hold those entries.
            var connectionSource = connections.Where(c => (c.ConnectionType == ConnectionType.Credential && c.Credentials.CredentialType == CredentialResolverConnectionType.DaldevelHub) ||
                                                          (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.DaldevelHub)) ||
                                                          c.ConnectionType == ConnectionType.Group
                                                    ).ToArray();

            tvConnectionTree.LoadConnectionList(connectionSource, true);
        }

        private void OnButtonPress(object sender, Gtk.ButtonPressEventArgs args)
        {
            // A double click acts as OK, but only while OK is enabled.
            if (args.Event.Type == Gdk.EventType.TwoButtonPress && butOk.Sensitive) butOk.Click();
        }

        private void OnRefreshEntries(object sender, EventArgs args)
        {
            storeEntry.Clear();
            LoadItems(hubVault.Id);

            TreeIter first;
            // Expands only the first top-level row, without opening its descendants.
            storeEntry.GetIterFirst(out first);
            tvEntries.ExpandRow(storeEntry.GetPath(first), false);
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            tvConnectionTree.CustomFilterString = txtSearch.Text;
            tvConnectionTree.ApplyFilter(txtSearch.Text);
            // Expands everything so that matches nested inside collapsed groups become visible.
            tvEntries.ExpandAll();

        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedEntry != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive) butOk.Click();
        }
    }
}
