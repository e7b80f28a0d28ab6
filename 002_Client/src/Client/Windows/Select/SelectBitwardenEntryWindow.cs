/*
 * A modal dialog that lists Bitwarden accounts under a single root row and returns the one the
 * user picks. OnRefreshVaultEntries fetches the accounts from BitwardenManager and caches them in
 * accountList. RefreshTree rebuilds the store from that cache and the search text, so typing
 * filters without fetching again. OK is enabled only when the selected row carries an account,
 * which excludes the root row, and activating a row presses OK only while it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using PasswordManagerAccess.Bitwarden;
using Builder = Gtk.Builder;

namespace Client.Windows.Select
{
    public class SelectBitwardenEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indices of storeAccount; the values in each AppendValues call must follow this
        /// order: name, icon, Account object.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeAccount;
        [Builder.Object] private readonly TreeStore storeAccount;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        /// <summary>
        /// Null until the first refresh; in that state RefreshTree shows only the root row.
        /// </summary>
        private List<Account> accountList;

        public SelectBitwardenEntryWindow()
            : this(BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectBitwardenEntryWindow.cs"))
        {
        }

        private SelectBitwardenEntryWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = Daldevel.RemoteDesktopManager.Properties.UIResources.mnuSearch;

            // Emits a click on the refresh button after Autoconnect, so whatever is connected to
            // that button runs while the dialog is being built.
            this.butRefresh.Click();
        }

        public Account SelectedAccount
        {
            get
            {
                // Returns null when no row is selected.
                if (!this.treeAccount.Selection.GetSelected(out var model, out var treeIter))
                {
                    return null;
                }

                // The root row stores null in the account column, so selecting it also yields
                // null.
                return (Account)model.GetValue(treeIter, MODEL_COLUMN_ACCOUNT);
            }
        }

        /// <summary>
        /// Refresh the display of the window's tree.
        /// </summary>
        private void RefreshTree()
        {
            var store = this.storeAccount;
            store.Clear();
            // The root row is added before the null check, so it appears even when no accounts are
            // loaded.
            var rootIter = store.AppendValues(Daldevel.RemoteDesktopManager.Properties.UIResources.gbHome, ImageResources.GroupRootSmall.ToPixbuf(), null);

            if (this.accountList == null)
            {
                return;
            }

            foreach (var account in this.accountList)
            {
                // Both sides are upper-cased, so the filter ignores case. For example, "mail"
                // matches "Gmail".
                if (account.Name.ToUpper().Contains(this.txtSearch?.Text.ToUpper() ?? string.Empty))
                {
                    store.AppendValues(rootIter, account.Name.ToString(), ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
                }
            }

            this.treeAccount.ExpandAll();
        }

        private void OnRefreshVaultEntries(object sender, EventArgs args)
        {
            // ToList takes a snapshot, so later searches filter this list instead of calling the
            // manager again.
            this.accountList = BitwardenManager.GetAccounts().ToList();
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSelectionChange(object sender, System.EventArgs args)
        {
            // Keeps OK disabled for the root row and when nothing is selected.
            this.butOk.Sensitive = this.SelectedAccount != null;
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
