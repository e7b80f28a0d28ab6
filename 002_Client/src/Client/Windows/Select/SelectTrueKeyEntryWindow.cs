/*
 * Lists the accounts from a True Key vault in a flat table (name, URL, note) and returns the one
 * the user picks. Refresh checks that the connection has an email and password, then asks
 * UIService to open the True Key sign-in, whose callback replaces the cached account list. The
 * table is rebuilt from that list on refresh and on each search change, keeping only names that
 * match.
 */
using Gtk;
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.TrueKey;

namespace Client.Windows.Select
{
    public class SelectTrueKeyEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_URL = 1;
        private const int MODEL_COLUMN_NOTE = 2;
        /// <summary>
        /// Column 3 holds the Account object itself, which SelectedAccount reads back; the
        /// constructor titles only the three text columns.
        /// </summary>
        private const int MODEL_COLUMN_ACCOUNT = 3;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView listAccount;
        [Builder.Object] private readonly ListStore storeAccount;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly CredentialsConnection connection;
        /// <summary>
        /// Created once in the constructor and refilled in place by the sign-in callback, so it
        /// never becomes null.
        /// </summary>
        private readonly List<Account> accounts;

        public SelectTrueKeyEntryWindow(CredentialsConnection credentialsConnection)
            : this(credentialsConnection, BuilderHelper.CreateBuilder())
        {
        }
        
        private SelectTrueKeyEntryWindow(CredentialsConnection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.listAccount.Columns[MODEL_COLUMN_NAME].Title = UIResources.lblName;
            this.listAccount.Columns[MODEL_COLUMN_URL].Title = UIResources.lblUrl;
            this.listAccount.Columns[MODEL_COLUMN_NOTE].Title = UIResources.lblNote;

            this.connection = credentialsConnection;
            this.accounts = new List<Account>();

            this.butRefresh.Click();
        }

        public Account SelectedAccount
        {
            get
            {
                if (!this.listAccount.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                // A direct cast works because every row in the store holds an Account in column 3.
                return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

        private void RefreshTree()
        {
            if (accounts == null)
            {
                return;
            }

            this.storeAccount.Clear();
            foreach (var account in accounts)
            {
                // Case-insensitive substring match on the account name; an empty search keeps
                // every account.
                if (account.Name.ToUpper().Contains(this.txtSearch?.Text.ToUpper() ?? string.Empty))
                {
                    this.storeAccount.AppendValues(account.Name, account.Url, account.Note, account);
                }
            }

            this.listAccount.ExpandAll();
        }

        private void OnRefreshVaultEntries(object sender, EventArgs args)
        {
            // Empty stored credentials stop the refresh before any sign-in, and the current list
            // stays unchanged.
            if (string.IsNullOrEmpty(this.connection.TrueKeyEmail) ||
                string.IsNullOrEmpty(this.connection.TrueKeyPassword))
            {
                UIService.ShowErrorMessage(MsgResources.TheCredentialsAreInvalid);
                return;
            }

            UIService.ShowTrueKeyUI(this.connection, (result) =>
            {
                // The callback clears the list first, so a result without a vault, or a vault with
                // null Accounts, leaves the table empty.
                accounts.Clear();
                if (result.Vault == null)
                {
                    return;
                }

                if (result.Vault.Accounts != null)
                {
                    accounts.AddRange(result.Vault.Accounts);
                }
            });

            // This runs once ShowTrueKeyUI returns, so the table shows the callback's changes only
            // if the callback has run by then.
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // Nothing selected gives null, which disables OK.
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
