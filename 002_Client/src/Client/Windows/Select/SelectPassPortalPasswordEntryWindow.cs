/*
 * Modal dialog that signs in to a PassPortal server with the given URL and credentials. It shows
 * the user's clients and their nested folders in a tree, and lists the passwords of the selected
 * client and folder. The constructor calls RefreshClients once; it gets a user result, trades its
 * key and secret for a token, then fetches clients and folders to build the tree. It stops with an
 * error message at the first step that fails. Selecting a folder or pressing refresh calls
 * RefreshPasswords, which signs in again, downloads all passwords, caches them and filters them by
 * the selected client and folder. Typing a search only changes each row's visible flag, which the
 * filter model reads to hide rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows.Select
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class SelectPassPortalPasswordEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indices of storeFolder, in the order AppendValues writes them: name, icon, owning
        /// client, and folder. The folder value is null for a client's root row.
        /// </summary>
        private const int TREE_COLUMN_NAME = 0;
        private const int TREE_COLUMN_IMAGE = 1;
        private const int TREE_COLUMN_CLIENT = 2;
        private const int TREE_COLUMN_FOLDER = 3;

        /// <summary>
        /// Column indices of storePassword. PASSWORD holds the PassPortalPassword object itself,
        /// and VISIBLE is the bool column that filterPassword reads to show or hide a row.
        /// </summary>
        private const int LIST_COLUMN_USERNAME = 0;
        private const int LIST_COLUMN_DESCRIPTION = 1;
        private const int LIST_COLUMN_TYPE = 2;
        private const int LIST_COLUMN_PASSWORD = 3;
        private const int LIST_COLUMN_VISIBLE = 4;

        #region Variables

        [Builder.Object] private readonly SearchEntry txtSearch = null;
        [Builder.Object] private readonly TreeView treeFolder = null;
        [Builder.Object] private readonly TreeStore storeFolder = null;
        [Builder.Object] private readonly TreeView listPassword = null;
        [Builder.Object] private readonly TreeModelFilter filterPassword = null;
        [Builder.Object] private readonly ListStore storePassword = null;
        [Builder.Object] private readonly Button butRefresh = null;
        [Builder.Object] private readonly Button butOk = null;

        private readonly string url;
        private readonly string username;
        private readonly string password;
        private readonly string passphrase;
        /// <summary>
        /// Not readonly, because RefreshClients and RefreshPasswords replace it with a fresh
        /// RequestUser result.
        /// </summary>
        private PassPortalRequestUserResult requestUserResult;
        /// <summary>
        /// Result of the last full password download. RefreshPasswords reuses it only when called
        /// with isFiltering true.
        /// </summary>
        private PassPortalPasswordsResult passwordsResult;

        #endregion

        public SelectPassPortalPasswordEntryWindow(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult) : this(url,
            username, password, passphrase, requestUserResult, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect must run first, because it fills the Builder.Object fields that the rest of
        /// the constructor uses.
        /// </summary>
        private SelectPassPortalPasswordEntryWindow(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.url = url;
            this.username = username;
            this.password = password;
            this.passphrase = passphrase;
            this.requestUserResult = requestUserResult;

            listPassword.Columns[LIST_COLUMN_USERNAME].Title = UIResources.lblUserName;
            listPassword.Columns[LIST_COLUMN_DESCRIPTION].Title = UIResources.lblDescription;
            listPassword.Columns[LIST_COLUMN_TYPE].Title = UIResources.lblType;

            // Ties the filter to the bool column, so a row with false in LIST_COLUMN_VISIBLE is
            // hidden from listPassword.
            filterPassword.VisibleColumn = LIST_COLUMN_VISIBLE;

            // If the caller passed a user result, the tree is built from it with no new
            // RequestUser call; otherwise the user is requested first.
            RefreshClients(this.requestUserResult != null);
        }

        public PassPortalPassword SelectedPassword
        {
            get
            {
                // Returns null when no row is selected, or when the row's fourth column does not
                // hold a PassPortalPassword.
                return !listPassword.Selection.GetSelected(out var model, out var iter) ? null : model.GetValue(iter, LIST_COLUMN_PASSWORD) as PassPortalPassword;
            }
        }

        private PassPortalFolder SelectedFolder
        {
            get
            {
                // Returns null both when nothing is selected and when a client root row is
                // selected, because those rows store null as their folder.
                return !treeFolder.Selection.GetSelected(out var model, out var iter) ? null : model.GetValue(iter, TREE_COLUMN_FOLDER) as PassPortalFolder;
            }
        }

        private PassPortalClient SelectedClient
        {
            get
            {
                // Every row, client or folder, stores its client, so this is non-null whenever any
                // row is selected.
                return !treeFolder.Selection.GetSelected(out var model, out var iter) ? null : model.GetValue(iter, TREE_COLUMN_CLIENT) as PassPortalClient;
            }
        }

        #region Methods

        /// <summary>
        /// With fromCache true, an existing requestUserResult is reused; with false, RequestUser is
        /// always called again. Every server step checks Response and shows that step's Message on
        /// failure. Exceptions are only logged, and any rows already appended stay in the tree.
        /// </summary>
        private void RefreshClients(bool fromCache = false)
        {
            try
            {
                storePassword.Clear();

                if (requestUserResult == null || !fromCache)
                {
                    requestUserResult = PassPortalHelper.RequestUser(url, username, password, passphrase);
                }

                if (requestUserResult == null)
                {
                    LogManager.LogDebug($"{nameof(RefreshClients)}: this.{nameof(requestUserResult)} is null.");
                    return;
                }
                if (!requestUserResult.Response)
                {
                    UIService.ShowErrorMessage(requestUserResult.Message, false);
                    return;
                }

                // The token and user id from this call are what the client and folder requests
                // below need.
                PassPortalAuthenticationResult authResult = PassPortalHelper.GetAuthenticationToken(url, requestUserResult.Key, requestUserResult.Secret);
                if (!authResult.Response)
                {
                    UIService.ShowErrorMessage(authResult.Message, false);
                    return;
                }

                PassPortalClientsResult clientsResult = PassPortalHelper.GetClients(url, authResult.Token, authResult.UserId);
                if (!clientsResult.Response)
                {
                    UIService.ShowErrorMessage(clientsResult.Message, false);
                    return;
                }

                PassPortalClient[] clients = clientsResult.Clients;
                // A null array and an empty array get different messages: the first means the
                // fetch failed, the second that no clients are assigned.
                if (clients == null)
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToFetchTheClients, false);
                    return;
                }
                if (!clients.Any())
                {
                    UIService.ShowErrorMessage(MsgResources.NoAssignedClientsCouldBeFound, false);
                    return;
                }

                PassPortalFoldersResult foldersResult = PassPortalHelper.GetFolders(url, authResult.Token);

                if (!foldersResult.Response)
                {
                    UIService.ShowErrorMessage(foldersResult.Message, false);
                    return;
                }

                // first generate the nodes
                foreach (PassPortalClient client in clients)
                {
                    // The null in the folder column marks this as a client row; AddChildrenNodes
                    // relies on that to pick the client's top-level folders.
                    TreeIter iterClient = storeFolder.AppendValues(client.Name, ImageResources.RibbonFolderSmall.ToPixbuf(), client, null);

                    AddChildrenNodes(iterClient, client, foldersResult.Folders);
                }

                treeFolder.ExpandAll();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        private void RefreshPasswords(bool isFiltering = false)
        {
            try
            {
                storePassword.Clear();

                PassPortalPasswordsResult passwordsResult;
                if (isFiltering && this.passwordsResult != null)
                {
                    passwordsResult = this.passwordsResult;
                }
                else
                {
                    // Unlike RefreshClients, this reuses any existing user result and requests a
                    // new one only when none is held.
                    if (requestUserResult == null)
                    {
                        requestUserResult = PassPortalHelper.RequestUser(url, username, password, passphrase);
                    }

                    if (requestUserResult == null)
                    {
                        LogManager.LogDebug($"{nameof(RefreshPasswords)}: this.{nameof(requestUserResult)} is null.");
                        return;
                    }
                    if (!requestUserResult.Response)
                    {
                        UIService.ShowErrorMessage(requestUserResult.Message, false);
                        return;
                    }

                    PassPortalAuthenticationResult authResult = PassPortalHelper.GetAuthenticationToken(url, requestUserResult.Key, requestUserResult.Secret);
                    if (!authResult.Response)
                    {
                        UIService.ShowErrorMessage(authResult.Message, false);
                        return;
                    }

                    // Checked after authentication, so with no tree selection the token is still
                    // fetched but no passwords are downloaded.
                    if (SelectedClient == null)
                    {
                        return;
                    }

                    passwordsResult = PassPortalHelper.GetAllPasswords(url, authResult.Token);
                    // Cached so that a later call with isFiltering true can skip the network.
                    this.passwordsResult = passwordsResult;
                }

                // A failed download just leaves the list empty; no message is shown.
                if (!passwordsResult.Response)
                {
                    return;
                }

                // A client row has no folder, so it selects passwords whose FolderID is "0". For
                // example, a folder row with Id "12" selects passwords whose FolderID is "12".
                string folderId = SelectedFolder?.Id ?? "0";
                PassPortalPassword[] filteredPasswords = passwordsResult.Passwords.Where(p => p.ClientId == SelectedClient?.Id && p.FolderID == folderId).ToArray();
                foreach (PassPortalPassword pass in filteredPasswords)
                {
                    // The visible flag is computed the same way as in OnSearchChange, so reloading
                    // keeps the current search applied. Both sides are upper-cased: a search for
                    // "adm" matches username "Admin".
                    storePassword.AppendValues(pass.Username, pass.Description, pass.CredentialName, pass, pass.Description.ToUpper().Contains(txtSearch.Text.ToUpper()) || pass.Username.ToUpper().Contains(txtSearch.Text.ToUpper()));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Recursive. For a client row (null folder) it takes that client's folders with an empty
        /// ParentId. For a folder row it takes that client's folders whose ParentId equals the
        /// folder's Id. It appends each one and recurses into it, so the tree depth follows the
        /// folder nesting.
        /// </summary>
        private void AddChildrenNodes(TreeIter iter, PassPortalClient client, PassPortalFolder[] folders)
        {
            List<PassPortalFolder> subFolders;
            // need to add root folders for the specific client
            if (storeFolder.GetValue(iter, TREE_COLUMN_FOLDER) == null)
            {
                subFolders = folders.Where(f => string.IsNullOrEmpty(f.ParentId) && f.ClientId == client.Id).ToList();
            }
            else
            {
                subFolders = folders.Where(f => f.ParentId == (storeFolder.GetValue(iter, TREE_COLUMN_FOLDER) as PassPortalFolder)?.Id && f.ClientId == client.Id).ToList();
            }

            foreach (PassPortalFolder folder in subFolders)
            {
                TreeIter iterChild = storeFolder.AppendValues(iter, folder.Name, ImageResources.RibbonFolderSmall.ToPixbuf(), client, folder);

                AddChildrenNodes(iterChild, client, folders);
            }
        }

        #endregion

        #region Events

        private void OnRefresh(object sender, EventArgs args)
        {
            RefreshPasswords();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            // GetIterFirst returns false for an empty store, so there is nothing to update.
            if (!storePassword.GetIterFirst(out TreeIter iter))
            {
                return;
            }
            do
            {
                string username = (string)storePassword.GetValue(iter, LIST_COLUMN_USERNAME);
                string description = (string)storePassword.GetValue(iter, LIST_COLUMN_DESCRIPTION);
                // Rewrites only the visible flag of the loaded rows, without reloading them. The
                // filter model then hides rows whose username or description lacks the search
                // text, ignoring case.
                storePassword.SetValue(iter, LIST_COLUMN_VISIBLE, username.ToUpper().Contains(txtSearch.Text.ToUpper()) || description.ToUpper().Contains(txtSearch.Text.ToUpper()));
            } while (storePassword.IterNext(ref iter));
        }

        private void OnFolderSelectionChange(object sender, EventArgs args)
        {
            RefreshPasswords();
        }

        private void OnEntrySelectionChange(object sender, EventArgs args)
        {
            // OK is enabled only while a password row is selected; OnSelect depends on this.
            butOk.Sensitive = SelectedPassword != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a row, such as by double-click, acts as OK only when OK is enabled.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }

        #endregion
    }
}
