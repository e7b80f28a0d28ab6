/*
 * Shows 1Password vaults and their accounts in a tree under one root row, and returns the chosen
 * Account together with its vault id. RefreshTree runs from the constructor and on each search
 * change. It clears the store, adds a folder row for each named vault, and opens that vault
 * through the session to list the accounts that match the search. Vault rows store the id but no
 * account, so SelectedVaultID can return a value while SelectedAccount is null and OK stays
 * disabled.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using PasswordManagerAccess.OnePassword;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    public class SelectOnePasswordWebEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;
        /// <summary>
        /// Column holding the vault id, which is filled on both vault rows and account rows.
        /// </summary>
        private const int MODEL_COLUMN_VAULTID = 3;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeVault;
        [Builder.Object] private readonly TreeStore storeVault;
        [Builder.Object] private readonly Button butOk;

        private readonly Session session;
        private readonly VaultInfo[] vaultsInfo;
        /// <summary>
        /// Every vault that LoadAccounts opens is added here.
        /// </summary>
        private readonly List<PasswordManagerAccess.OnePassword.Vault> vaults = new List<PasswordManagerAccess.OnePassword.Vault>();

        public SelectOnePasswordWebEntryWindow(VaultInfo[] vaults, Session session) : this(vaults, session, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectOnePasswordWebEntryWindow.cs"))
        { }

        private SelectOnePasswordWebEntryWindow(VaultInfo[] vaults, Session session, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.session = session;
            vaultsInfo = vaults;

            RefreshTree();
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

        public string SelectedVaultID
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                // Reads the vault id column, so it also returns a value when a vault row is
                // selected.
                return treeVault.Selection.GetSelected(out model, out iter)
                    ? model.GetValue(iter, MODEL_COLUMN_VAULTID) as string
                    : null;
            }
        }

        private void RefreshTree()
        {
            // Returns before clearing, so a null vault list keeps whatever rows the store already
            // has.
            if (vaultsInfo == null) return;

            storeVault.Clear();

            var imgCredential = ImageResources.GroupFolderSmall.ToPixbuf();

            // The root row has no account and no vault id, so selecting it yields null for both
            // properties.
            var rootNode = storeVault.AppendValues(UIResources.lblCredential, imgCredential, null);

            foreach (var vaultInfo in vaultsInfo)
            {
                LoadVaultInfo(vaultInfo, rootNode);
            }

            treeVault.ExpandAll();
        }

        private void LoadVaultInfo(VaultInfo vaultInfo, TreeIter parentNode)
        {
            // A vault with a blank name gets no row, and its accounts are not opened.
            if (string.IsNullOrWhiteSpace(vaultInfo.Name)) return;

            var imgCredential = ImageResources.GroupFolderSmall.ToPixbuf();

            var node = storeVault.AppendValues(parentNode, vaultInfo.Name, imgCredential, null, vaultInfo.Id);

            LoadAccounts(vaultInfo, node);
        }

        private void LoadAccounts(VaultInfo vaultInfo, TreeIter parentNode)
        {
            if (vaultInfo == null) return;

            // Runs on every refresh, so each search change opens every named vault again.
            var vault = PasswordManagerAccess.OnePassword.Client.OpenVault(vaultInfo, session);
            vaults.Add(vault);

            var imgCredential = ImageResources.CredentialDefaultSmall.ToPixbuf();

            foreach (var account in vault.Accounts)
            {
                // An empty search keeps all accounts; otherwise the name must match
                // case-insensitively, so "srv" keeps "Prod-SRV".
                if (!string.IsNullOrEmpty(txtSearch.Text) && !account.Name.ToUpper().Contains(txtSearch.Text.ToUpper())) continue;

                storeVault.AppendValues(parentNode, account.Name, imgCredential, account, vaultInfo.Id);
            }
        }

        private void OnExpendAll(object sender, EventArgs e)
        {
            treeVault.ExpandAll();
        }

        private void OnCollapseAll(object sender, EventArgs e)
        {
            treeVault.CollapseAll();
        }

        private void OnSearchChange(object sender, EventArgs e)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs e)
        {
            // Enables OK only on account rows, because vault rows and the root row hold no
            // Account.
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive) butOk.Click();
        }
    }
}
