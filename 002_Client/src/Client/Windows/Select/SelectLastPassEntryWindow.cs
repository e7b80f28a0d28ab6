/*
 * Shows LastPass accounts as a folder tree under a single root row named after the LastPass
 * account, and returns the picked Account. The accounts come either straight from the caller or,
 * when a credentials connection is given, from LastPassService after it is initialized with that
 * connection. BuildTree rebuilds the whole store on every search change. It places each matching
 * account under folder rows that GetGroupNode creates from the account's backslash-separated path.
 * Folder and root rows carry no Account, so OK is enabled only on account rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

using Gtk;

using PasswordManagerAccess.LastPass;

using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class SelectLastPassEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeAccount;
        [Builder.Object] private readonly TreeStore storeAccount;
        [Builder.Object] private readonly Button butOk;

        private readonly IEnumerable<Account> accountList;
        private readonly string accountName;
        
        public SelectLastPassEntryWindow(IEnumerable<Account> accountList, string accountName) : this(null, accountList, accountName, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectLastPassEntryWindow.cs"))
        { }

        public SelectLastPassEntryWindow(CredentialsConnection credentialsConnection) : this(credentialsConnection, null, null, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectLastPassEntryWindow.cs"))
        { }

        private SelectLastPassEntryWindow(CredentialsConnection credentialsConnection, IEnumerable<Account> accountList, string accountName, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.accountList = accountList;
            this.accountName = accountName;

            if (credentialsConnection != null)
            {
                if (this.accountList == null || this.accountName == null)
                {
                    // The list and name are taken from the service only when initialization
                    // succeeds; otherwise accountList stays null and the tree stays empty.
                    LastPassService.Init(credentialsConnection);

                    if (LastPassService.IsInitialized)
                    {
                        this.accountList = LastPassService.AccountList();
                        this.accountName = credentialsConnection.LastPassAccountName;
                    }
                }
            }

            BuildTree();
        }

        public Account SelectedAccount
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                return treeAccount.Selection.GetSelected(out model, out iter)
                    ? model.GetValue(iter, MODEL_COLUMN_ACCOUNT) as Account
                    : null;
            }
        }

        private void BuildTree()
        {
            storeAccount.Clear();

            // Clearing happens before this check, so a null list yields an empty tree with no root
            // row.
            if (accountList == null) return;

            var imgCredential = ImageResources.GroupFolderSmall.ToPixbuf();

            // The root row has only a name and an icon; its account column stays empty, which
            // keeps OK disabled when the root is selected.
            var rootNode = storeAccount.AppendValues(accountName, imgCredential);

            foreach (var account in accountList)
            {
                // Case-insensitive name match. It runs before the group-marker test, so a group
                // marker whose name misses the search adds no folder.
                if (!account.Name.ToUpper().Contains(txtSearch.Text.ToUpper())) continue;

                // A path of "(none)" means the account sits directly under the root.
                var group = account.Path == "(none)" ? string.Empty : account.Path;

                // Entries with this marker URL only create their folder path and get no row of
                // their own.
                if (account.Url == "http://group")
                {
                    GetGroupNode(group, rootNode);
                    continue;
                }

                var parrentNode = !string.IsNullOrEmpty(group)
                    ? GetGroupNode(group, rootNode)
                    : rootNode;

                storeAccount.AppendValues(parrentNode, account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
            }

            treeAccount.ExpandAll();
        }

        private TreeIter GetGroupNode(string groupString, TreeIter rootNode)
        {
            // Splits on backslashes and drops empty segments. For example, Work\Servers gives Work
            // then Servers, so the account ends up under root, then Work, then Servers.
            var groups = new Queue<string>(groupString.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

            var currentNode = rootNode;
            var iter = new TreeIter();

            foreach (var groupName in groups)
            {
                // A node with no children cannot already hold the folder, so the folder is
                // appended straight away.
                if (!storeAccount.IterHasChild(currentNode))
                {
                    currentNode = storeAccount.AppendValues(currentNode, groupName, ImageResources.GroupFolderSmall.ToPixbuf());
                    continue;
                }

                storeAccount.IterChildren(out iter, currentNode);

                var bFound = false;

                do
                {
                    // Names are compared case-sensitively, so "work" and "Work" become separate
                    // folders.
                    bFound = (storeAccount.GetValue(iter, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty).Equals(groupName);

                } while (!bFound && storeAccount.IterNext(ref iter));

                // A matching folder is reused; otherwise a new folder is appended under the
                // current node.
                if (bFound)
                {
                    currentNode = iter;
                }
                else
                {
                    currentNode = storeAccount.AppendValues(currentNode, groupName, ImageResources.GroupFolderSmall.ToPixbuf());
                }
            }

            return currentNode;
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            BuildTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive) butOk.Click();
        }
    }
}
