/*
 * Lists the accounts of a Dashlane vault with name, URL and note, lets the user narrow them by
 * search text and returns the chosen Account. The constructor titles and ellipsizes the columns,
 * loads the store once, installs the filter's visibility function and then clicks refresh, which
 * reloads the store and refilters. Each search change only refilters and expands. OK is enabled
 * only while the selected row carries an Account.
 */
using System;
using Client.Helpers;
using Gtk;
using Pango;
using PasswordManagerAccess.Dashlane;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    public class SelectDashlaneEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// These indices serve both the store's columns and treeVault.Columns, so the view's first
        /// three columns must follow the same order as the model.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_URL = 1;
        private const int MODEL_COLUMN_NOTE = 2;
        private const int MODEL_COLUMN_ACCOUNT = 3;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeVault;
        [Builder.Object] private readonly TreeModelFilter storeFiltered;
        [Builder.Object] private readonly TreeStore storeVault;

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly Vault vault;

        public SelectDashlaneEntryWindow(Vault vault) : this(vault, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectDashlaneEntryWindow.cs"))
        { }

        private SelectDashlaneEntryWindow(Vault vault, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.vault = vault;

            treeVault.Columns[MODEL_COLUMN_URL].Title = UIResources.lblUrl;
            treeVault.Columns[MODEL_COLUMN_NAME].Title = UIResources.lblName;
            treeVault.Columns[MODEL_COLUMN_NOTE].Title = UIResources.lblNote;

            var cellURL = treeVault.Columns[MODEL_COLUMN_URL].Cells[0] as CellRendererText;
            // The cast check skips any column whose first renderer is not a text renderer.
            if (cellURL != null) cellURL.Ellipsize = EllipsizeMode.End;

            var cellName = treeVault.Columns[MODEL_COLUMN_NAME].Cells[0] as CellRendererText;
            if (cellName != null) cellName.Ellipsize = EllipsizeMode.End;

            var cellNote = treeVault.Columns[MODEL_COLUMN_NOTE].Cells[0] as CellRendererText;
            if (cellNote != null) cellNote.Ellipsize = EllipsizeMode.End;

            InitializeTree();

            storeFiltered.VisibleFunc = (model, iter) =>
            {
                // Missing cell values become empty strings so the ToUpper calls below never
                // receive null.
                var name = model.GetValue(iter, MODEL_COLUMN_NAME) as string ?? string.Empty;
                var url = model.GetValue(iter, MODEL_COLUMN_URL) as string ?? string.Empty;
                var note = model.GetValue(iter, MODEL_COLUMN_NOTE) as string ?? string.Empty;

                // Case-insensitive substring match on any of the three fields, and an empty search
                // matches every row; for example, the text "mail" keeps a row named "WebMail" that
                // has no URL.
                return name.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                       url.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                       note.ToUpper().Contains(txtSearch.Text.ToUpper());
            };

            butRefresh.Click();
        }

        public Account SelectedAccount
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                return treeVault.Selection.GetSelected(out model, out iter)
                    ? model.GetValue(iter, MODEL_COLUMN_ACCOUNT) as Account
                    : null;
            }
        }

        private void InitializeTree()
        {
            // Cleared first so a refresh replaces rows instead of appending duplicates; a null
            // vault leaves the list empty.
            storeVault.Clear();

            if (vault == null) return;

            foreach (var account in vault.Accounts)
            {
                // The value order matches the MODEL_COLUMN constants 0 to 3, and the last value
                // holds the Account that SelectedAccount returns.
                storeVault.AppendValues(account.Name, account.Url, account.Note, account);
            }
        }

        private void RefreshTree()
        {
            // Re-runs the visibility function against the current search text.
            storeFiltered.Refilter();
            treeVault.ExpandAll();
        }

        private void OnButRefresh(object sender, EventArgs args)
        {
            InitializeTree();
            RefreshTree();
        }


        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive) butOk.Click();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedAccount != null;
        }
    }
}
