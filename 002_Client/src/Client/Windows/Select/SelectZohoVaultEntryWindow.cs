/*
 * A modal dialog that signs in to a password vault with the given credentials, lists its accounts
 * and returns the one selected. The constructor stores the credentials, with null replaced by
 * empty, and clicks refresh; that handler loads the accounts and rebuilds the tree. Search text
 * filters the cached array without reloading. Selection changes turn the OK button on or off, and
 * activating a row clicks OK when it is enabled. SelectedAccount reads the account object kept in
 * the store's third column.
 */
using System;
using System.Linq;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using PasswordManagerAccess.ZohoVault;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows.Select
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class SelectZohoVaultEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Store column layout: name, icon, and the account object itself.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;

        #region Fields

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeVault;
        [Builder.Object] private readonly TreeStore storeVault;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly string username;
        private readonly string password;
        private readonly string passphrase;

        /// <summary>
        /// Cached accounts from the last successful load; null before a load and after a failed
        /// one.
        /// </summary>
        private Account[] zohoVaultEntries;

        #endregion

        #region Constructors

        public SelectZohoVaultEntryWindow(string userName, string password, string passphrase) : this(userName, password
            , passphrase, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectZohoVaultEntryWindow.cs"))
        {
        }

        private SelectZohoVaultEntryWindow(string userName, string password, string passphrase, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            username = userName ?? string.Empty;
            this.password = password ?? string.Empty;
            this.passphrase = passphrase ?? string.Empty;

            // Clicking refresh runs the load handler, so the accounts are fetched during
            // construction.
            butRefresh.Click();
        }

        #endregion

        #region Properties

        public Account SelectedAccount
        {
            get
            {
                if (treeVault.Selection.GetSelected(out var model, out var iter))
                    return (Account) model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
                return null;
            }
        }

        #endregion

        #region Private Methods

        private void RefreshTree()
        {
            // With nothing loaded the tree is left as it is, not cleared, so rows from an earlier
            // load stay visible.
            if (zohoVaultEntries == null)
                return;

            storeVault.Clear();

            foreach (var entry in zohoVaultEntries)
            {
                // This is a case-insensitive substring match done by upper-casing both sides. An
                // empty search keeps every entry; for example, "mail" matches "WebMail Admin".
                if (!entry.Name.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty))
                    continue;

                storeVault.AppendValues(entry.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), entry);
            }

            treeVault.ExpandAll();
        }

        #endregion

        #region Events

        private void OnRefreshVaultEntries(object sender, EventArgs args)
        {
            try
            {
                // Accounts are fetched only when initialization reports success; a false result
                // keeps the previous array.
                if (ZohoVaultService.InitializeVault(username, password, passphrase))
                    zohoVaultEntries = ZohoVaultService.GetAccounts();
            }
            catch (Exception e)
            {
                // Any failure is only logged at debug level and empties the cache; the user is
                // shown no error.
                LogManager.LogDebug(e);

                zohoVaultEntries = null;
            }

            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // OK is enabled only while an account row is selected.
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Row activation goes through the OK button, so it obeys the same enabled check.
            if (butOk.Sensitive)
                butOk.Click();
        }

        #endregion
    }
}
