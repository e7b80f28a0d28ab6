/*
 * Modal dialog that lists the password-list items passed in for a connection, and shows that
 * connection's image, name and group. The chosen item is exposed through CurrentItem after OK. A
 * refresh or search change rebuilds the list from the same array, keeping items whose host, user
 * or description contains the search text, ignoring case.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows.Select
{
    public class SelectPasswordListEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// The item object sits in the fifth column, after host, user, description and expiration
        /// text, as RefreshTree appends them.
        /// </summary>
        private const int MODEL_COLUMN_ITEM = 4;

        #region Variables

        [Builder.Object] private readonly Image imgConnection = null;
        [Builder.Object] private readonly Label lblGroup = null;
        [Builder.Object] private readonly Label lblName = null;
        [Builder.Object] private readonly TreeView treeView = null;
        [Builder.Object] private readonly SearchEntry txtSearch = null;
        [Builder.Object] private readonly Button butOk = null;
        [Builder.Object] private readonly Button butRefresh = null;

        private readonly PasswordListItem[] entries;

        #endregion

        public SelectPasswordListEntryWindow(PasswordListItem[] passwords, Connection owner) : this(passwords, owner,
            BuilderHelper.CreateBuilder())
        {
        }

        private SelectPasswordListEntryWindow(PasswordListItem[] passwords, Connection owner, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            txtSearch.PlaceholderText = UIResources.mnuSearch;

            entries = passwords;

            imgConnection.Pixbuf = (Gdk.Pixbuf)owner.LargeImage;
            lblName.Text = owner.NameExpanded;
            lblGroup.Text = owner.GroupMain;

            RefreshTree();
        }

        /// <summary>
        /// Set only in OnOk, so it stays null when the dialog is closed any other way.
        /// </summary>
        public PasswordListItem CurrentItem { get; private set; }

        private PasswordListItem SelectedItem
        {
            get
            {
                return !treeView.Selection.GetSelected(out var model, out var iter) ? null : model.GetValue(iter, MODEL_COLUMN_ITEM) as PasswordListItem;
            }
        }

        #region Methods

        private void RefreshTree()
        {
            // If the tree view's model is not a ListStore, nothing is shown.
            if (!(treeView.Model is ListStore passwordStore))
            {
                return;
            }

            passwordStore.Clear();

            if (entries == null)
            {
                return;
            }

            // An empty search matches every item, because Contains("") is true.
            string search = txtSearch.Text.ToUpper();

            foreach (PasswordListItem pass in entries.Where(pass => pass.Host.ToUpper().Contains(search) || pass.User.ToUpper().Contains(search) || pass.Description.ToUpper().Contains(search)))
            {
                passwordStore.AppendValues(pass.Host, pass.User, pass.Description, pass.ExpirationDateTimeString, pass);
            }
        }

        #endregion

        #region Events

        private void OnOk(object sender, EventArgs args)
        {
            // Copied from the selection before the dialog hides, so callers can still read it
            // afterwards.
            CurrentItem = SelectedItem;
            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedItem != null;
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
