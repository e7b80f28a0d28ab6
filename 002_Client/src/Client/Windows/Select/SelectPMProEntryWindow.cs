/*
 * Lets the user pick one account from a Password Manager Pro server, shown as resources with their
 * accounts beneath them. Loading runs through the refresh handler, which the constructor fires.
 * That handler clears the store and rebuilds it from PMProManager calls, using a URL taken from
 * the connection. Every row passes through filterStore, whose visibility callback combines the
 * search text with the filter mode chosen in the combo box. The public name and ID properties read
 * the credential object stored in the selected row, so they return values only while an account
 * row is selected.
 */
using Gtk;
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class SelectPMProEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Columns of entryStore: the display name at 0, an icon at 1, and at 2 a
        /// PMProCredentialInfo for account rows or null for resource rows. OnFilter and
        /// SelectedPMCredential use that null to tell the two kinds of row apart.
        /// </summary>
        private const int PMPROENTRY_NAME_COLUMN = 0;
        /// <summary>
        /// Index into the filter-type combo's own model, not into entryStore; OnFilterTypeChanged
        /// reads the selected enum value from this column.
        /// </summary>
        private const int FILTERMODE_VALUE_COLUMN = 1;
        private const int PMPROENTRY_VALUE_COLUMN = 2;

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly ComboBox cbFilterType;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeStore entryStore;
        [Builder.Object] private readonly TreeModelFilter filterStore;
        [Builder.Object] private readonly TreeView treeVault;

        /// <summary>
        /// Read by OnFilter on every refilter and changed only in OnFilterTypeChanged.
        /// </summary>
        private PasswordManagerProFilterMode currentFilterMode;
        private readonly CredentialsConnection Connection;

        public SelectPMProEntryWindow(CredentialsConnection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private SelectPMProEntryWindow(CredentialsConnection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields, so it has to run before any of them
            // is used below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            Connection = connection;
            cbFilterType.PopulateLocalized<PasswordManagerProFilterMode>(x => x == PasswordManagerProFilterMode.AccountAndResource);
            // The visibility callback is set before the first load, so rows added during the
            // constructor's refresh are already filtered.
            filterStore.VisibleFunc = OnFilter;
            
            // Clicking the refresh button here runs its bound handler, so the tree is filled as
            // the dialog is built.
            butRefresh.Click();
        }

        /// <summary>
        /// These four accessors return an empty string, never null, both when nothing is selected
        /// and when a resource row is selected, because resource rows carry no credential.
        /// </summary>
        public string ResourceName => SelectedPMCredential?.ResourcesName ?? string.Empty;

        public string ResourceID => SelectedPMCredential?.ResourcesID ?? string.Empty;

        public string AccountName => SelectedPMCredential?.AccountName ?? string.Empty;

        public string AccountID => SelectedPMCredential?.AccountID ?? string.Empty;

        private PMProCredentialInfo SelectedPMCredential
        {
            get
            {
                if (!treeVault.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                // The `as` cast returns null for resource rows, whose column 2 is null.
                return model.GetValue(iter, PMPROENTRY_VALUE_COLUMN) as PMProCredentialInfo;
            }
        }

        private string PMProWebUrlWithPort
        {
            get
            {
                // With IP resolution turned off, the stored URL is used as it is, with the port
                // added.
                if (!OptionManager.Options.ResolvePMProURLIntoIPAddress)
                {
                    return StringUtils.AddPortToURL(Connection.PMProWebUrl, Connection.PMProPort);
                }
                
                try
                {
                    var uri = new Uri(Connection.PMProWebUrl);
                    
                    if (PingManager.GetResolvedConnetionIPAddress(uri.Host, out var address))
                    {
                        Connection.PMProWebUrl = Connection.PMProWebUrl.Replace(uri.Host, address.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A URL the Uri constructor rejects ends here: the message is shown and
                    // logged, and an empty string goes back to the PMProManager calls.
                    UIManager.ShowErrorMessage(ex.Message);
                    LogManager.LogSilentError(ex, true);
                    return string.Empty;
                }

                return StringUtils.AddPortToURL(Connection.PMProWebUrl, Connection.PMProPort);
            }
        }

        /// <summary>
        /// Builds a two-level tree in which each resource pair (Key is the ID, Value is the name)
        /// becomes a parent row and each of its account pairs becomes a child row holding a
        /// PMProCredentialInfo.
        /// </summary>
        private void LoadItemsInTreeView()
        {
            UIService.ShowWaitProgress(string.Empty);
            // PMProWebUrlWithPort is a property, so it is evaluated again here and once more for
            // each resource below; with resolution on, every evaluation repeats the host lookup.
            var resources = PMProManager.GetResources(PMProWebUrlWithPort, Connection.PMProAuthToken);

            // A null or empty result leaves the store as the caller cleared it, and the wait
            // indicator is still hidden.
            if (ArrayUtils.IsNullOrEmpty(resources))
            {
                UIManager.HideWaitProgress();
                return;
            }

            foreach (var resourceItem in resources)
            {
                // Resource rows get null in the value column, which marks them as resources for
                // OnFilter and for the selection.
                var entryItemRow = entryStore.AppendValues(resourceItem.Value, ImageResources.NavAllSmall.ToPixbuf(), null);
                var accounts = PMProManager.GetAccounts(PMProWebUrlWithPort, resourceItem.Key, Connection.PMProAuthToken);
                
                foreach (var entryItem in accounts)
                {
                    var credential = new PMProCredentialInfo
                                     {
                                         ResourcesID = resourceItem.Key,
                                         ResourcesName = resourceItem.Value,
                                         AccountID = entryItem.Key,
                                         AccountName = entryItem.Value
                                     };
                    
                    entryStore.AppendValues(entryItemRow, credential.AccountName, ImageResources.CredentialPMProSmall.ToPixbuf(), credential);
                }
            }

            UIManager.HideWaitProgress();
        }

        private void OnRefreshEntries(object sender, EventArgs args)
        {
            UIManager.ShowWaitProgress(MsgResources.ConnectingToPasswordManagerPro + "...");
            
            // Clearing the search first means each reload starts with every row matching the
            // search text.
            txtSearch.Text = string.Empty;
            entryStore.Clear();
            
            LoadItemsInTreeView();
            
            // Refilter runs after loading so the current mode and search apply to the new rows,
            // and ExpandAll opens the newly added parents.
            filterStore.Refilter();
            treeVault.ExpandAll();

            UIManager.HideWaitProgress();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            filterStore.Refilter();
            treeVault.ExpandAll();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Only account rows carry a credential, so OK stays disabled for resource rows and for
            // no selection.
            butOk.Sensitive = SelectedPMCredential != null;
        }

        private void OnFilterTypeChanged(object sender, EventArgs args)
        {
            if (cbFilterType.GetActiveIter(out var itemIter))
            {
                // Column 1 of the combo model holds the enum value; Refilter then re-runs OnFilter
                // for every row under the new mode.
                currentFilterMode = (PasswordManagerProFilterMode)cbFilterType.Model.GetValue(itemIter, FILTERMODE_VALUE_COLUMN);
                filterStore.Refilter();
                treeVault.ExpandAll();
            }
        }

        private void OnExpendAll(object sender, EventArgs args)
        {
            treeVault.ExpandAll();
        }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            treeVault.CollapseAll();
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a row confirms through OK only when an account row is selected, so
            // double-clicking a resource does nothing.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }

        /// <summary>
        /// Match test: a case-insensitive substring test of the row name against the search text.
        /// An empty search matches every row whose name is a string, and a row with a null name
        /// never matches on its own name.
        /// </summary>
        private bool OnFilter(ITreeModel model, TreeIter iter)
        {
            var result = true;
            var containsSearchString = (model.GetValue(iter, PMPROENTRY_NAME_COLUMN) as string)?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false;

            switch (currentFilterMode)
            {
                case PasswordManagerProFilterMode.AccountAndResource:
                case PasswordManagerProFilterMode.Account:
                    // Resource rows (null value) always stay visible, so each matching account
                    // keeps a visible parent; TreeModelFilter hides the children of a hidden row.
                    result = containsSearchString || model.GetValue(iter, PMPROENTRY_VALUE_COLUMN) == null;
                    break;
                case PasswordManagerProFilterMode.Resource:
                    // Account rows always pass, so a matching resource shows all its accounts,
                    // while a resource that does not match hides its accounts along with it.
                    result = containsSearchString || model.GetValue(iter, PMPROENTRY_VALUE_COLUMN) != null;
                    break;
                case PasswordManagerProFilterMode.ResourceAndChild:
                    var childResult = false;
                    // Only direct children are checked. For example, with the search "sql",
                    // resource "DB" stays visible because its child "sqladmin" matches, and the
                    // non-matching accounts under it are hidden; account rows have no children, so
                    // only their own names count.
                    if (model.IterHasChild(iter))
                    {
                        for (var i = 0; i < model.IterNChildren(iter); i++)
                        {
                            if (!model.IterNthChild(out var childIter, iter, i))
                            {
                                continue;
                            }

                            childResult = (model.GetValue(childIter, PMPROENTRY_NAME_COLUMN) as string)?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false;
                            if (childResult)
                            {
                                break;
                            }
                        }
                    }

                    result = childResult || containsSearchString;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Payload kept in column 2 of account rows, holding both the resource and the account
        /// key/value pairs from which the row was built.
        /// </summary>
        private class PMProCredentialInfo
        {
            public string AccountID { get; set; }

            public string AccountName { get; set; }

            public string ResourcesID { get; set; }

            public string ResourcesName { get; set; }
        }
    }
}
