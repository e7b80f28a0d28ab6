/*
 * Edits the credentials of a connection for three modes, File, Integrated and Web, read from the
 * second column of the mode store. The constructor binds widgets, wraps the two secret entries
 * with visibility buttons, and fills the combos and fields from the stored credentials. The change
 * and toggle handlers only show, hide or enable widget groups. Save clears fields made redundant
 * by the mode and checkboxes, then writes the remaining fields back whatever the mode.
 * OnBrowseKeyItem and OnBrowseVaults open a keychain or a session from the current form values.
 * OnBrowseVaults writes the picked account and vault ids into the connection directly, before any
 * Save.
 */
using System;
using System.IO;
using Client.Helpers;
using Client.Views.Controls;
using Client.Views.Connections;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.OnePassword;

using OnePasswordManagement;
using Daldevel.Utils;
using Core.Graphics;
using Gtk;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(OnePasswordCredentialResolverConnectionTypeDescriptor))]
    public class OnePasswordCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Fields

        /// <summary>
        /// Wrapped by hand in the constructor around a raw entry and its visibility button, not
        /// bound by Autoconnect.
        /// </summary>
        private readonly PasswordEntry txtPassword;
        private readonly PasswordEntry txtSecretKey;
        
        [Builder.Object] private readonly Label lblFeatureNotSupported;
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly ListStore storeMode;
        [Builder.Object] private readonly Grid grid;
        [Builder.Object] private readonly ComboBox cbHost;
        [Builder.Object] private readonly ListStore storeHost;
        [Builder.Object] private readonly ComboBox cbRegion;
        [Builder.Object] private readonly ListStore storeRegion;
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtTitleIntegrated;
        [Builder.Object] private readonly Button butTitleIntegrated;
        [Builder.Object] private readonly Entry txtTitleWeb;
        [Builder.Object] private readonly Button butTitleWeb;
        [Builder.Object] private readonly Entry txtDomainSearch;
        [Builder.Object] private readonly Entry txtUuid;
        [Builder.Object] private readonly CheckButton chkAccountSettings;
        [Builder.Object] private readonly CheckButton chkAskPassword;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgRegion;
        [Builder.Object] private readonly SizeGroup sgUrl;
        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgIntegrated;
        [Builder.Object] private readonly SizeGroup sgWeb;

        /// <summary>
        /// The credentials of this connection are read by LoadSettings and written by Save and
        /// OnBrowseVaults.
        /// </summary>
        private readonly Connection connection;

        #endregion

        public OnePasswordCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/OnePasswordCredentialSettingsView.cs"))
        { }

        private OnePasswordCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect runs first so the Builder.Object fields exist before Translate and
            // LoadSettings use them.
            builder.Autoconnect(this);
            this.Translate();
            this.connection = connection;
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butKeyVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };
            // The secret key gets its own visibility button, separate from the password's.
            txtSecretKey = new PasswordEntry(builder.GetRawOwnedObject("txtSecretKey"), builder.GetObject("butKeyVisibility") as Button) { TouchConnection = this.connection };
            // Loading runs last, once both PasswordEntry wrappers exist.
            LoadSettings();
        }

        /// <summary>
        /// Reads the enum from column 1 of the mode store for the active row. With no active row it
        /// falls back to File, so callers always get a mode.
        /// </summary>
        private OnePasswordModeType Mode
        {
            get
            {
                if (cbMode.GetActiveIter(out var iter))
                {
                    return (OnePasswordModeType)storeMode.GetValue(iter, 1);
                }

                return OnePasswordModeType.File;
            }
        }

        #region ISaveable implementation
        /// <summary>
        /// Always returns true: this editor has no validation step, and for other credential types
        /// nothing is touched.
        /// </summary>
        public override bool Save()
        {
            if(connection.Credentials.CredentialType != CredentialResolverConnectionType.OnePassword)
            {
                return true;
            }

            // Mode is written first because the switch below reads it back from the credentials.
            connection.Credentials.OnePasswordMode = Mode;
            switch (connection.Credentials.OnePasswordMode)
            {
                // Neither widget is among the values copied at the end, so clearing them changes
                // only the form.
                case OnePasswordModeType.File:
                    txtDatabase.Text        = string.Empty;
                    txtTitleIntegrated.Text = string.Empty;
                    break;
                case OnePasswordModeType.Integrated:
                    // Integrated mode blanks the stored entry name and sets the same fixed port
                    // and browser values as Web mode.
                    connection.Credentials.LastPassName         = string.Empty;
                    connection.Credentials.WebFillerPort        = 9999;
                    connection.Credentials.WebBrowserApplication = WebBrowserApplication.Chrome;
                    break;
                case OnePasswordModeType.Web:
                    // A blank uuid is generated once and kept in the field, so it is written below
                    // and reused on later saves.
                    if (string.IsNullOrEmpty(txtUuid.Text))
                    {
                        txtUuid.Text = PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid();
                    }

                    // List prompting drops the chosen title and account id so no fixed account
                    // stays selected.
                    if (chkPromptList.Active)
                    {
                        txtTitleWeb.Text = string.Empty;
                        connection.Credentials.OnePasswordAccountId = string.Empty;
                    }

                    // Using the account settings blanks the per-entry username, password and
                    // secret key and turns off always-ask, so none of those values are stored on
                    // the connection.
                    if (chkAccountSettings.Active)
                    {
                        txtUsername.Text = string.Empty;
                        txtPassword.Password = string.Empty;
                        txtSecretKey.Password = string.Empty;
                        chkAskPassword.Active = false;
                    }

                    // The host mode is read from the combo only in Web mode; other modes keep the
                    // stored host mode.
                    if (cbHost.GetActiveIter(out var iter))
                    {
                        connection.Credentials.OnePasswordWebHostMode = (OnePasswordWebHostMode)storeHost.GetValue(iter, 1);
                    }

                    // Default-region hosting uses no custom URL, so the URL field is emptied
                    // before it is written.
                    if (connection.Credentials.OnePasswordWebHostMode == OnePasswordWebHostMode.DefaultAccountRegion)
                    {
                        txtUrl.Text = string.Empty;
                    }
                    connection.Credentials.LastPassName = string.Empty;
                    connection.Credentials.WebFillerPort = 9999;
                    connection.Credentials.WebBrowserApplication = WebBrowserApplication.Chrome;
                    break;
            }

            // The region is written for every mode whenever a row is active, after the
            // mode-specific clearing.
            if (cbRegion.GetActiveIter(out var region))
            {
                connection.Credentials.OnePasswordWebEndpoint = (OnePasswordWebEndpoint)storeRegion.GetValue(region, 1);
            }

            // Every field is copied back whatever the mode. For example, with list prompting on in
            // Web mode, OnePasswordAccountName ends up empty because txtTitleWeb was cleared
            // above.
            connection.Credentials.OnePasswordWebUrl                 = txtUrl.Text;
            connection.Credentials.OnePasswordUseMyAccountSettings   = chkAccountSettings.Active;
            connection.Credentials.OnePasswordUsername               = txtUsername.Text;
            connection.Credentials.OnePasswordDatabasePassword       = txtPassword.Password;
            connection.Credentials.OnePasswordAlwaysPromptForPassword = chkAskPassword.Active;
            connection.Credentials.OnePasswordSecretKey              = txtSecretKey.Password;
            connection.Credentials.OnePasswordAccountName            = txtTitleWeb.Text;
            connection.Credentials.PromptForCredential               = chkPromptList.Active;
            connection.Credentials.OnePasswordWebDomainField         = txtDomainSearch.Text;
            connection.Credentials.OnePasswordUuid                   = txtUuid.Text;
            return true;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// PopulateLocalized gets a predicate that picks the row whose value equals the stored
        /// enum, so each combo opens on the saved choice.
        /// </summary>
        private void LoadSettings()
        {
            cbMode.PopulateLocalized((OnePasswordModeType value) => value == connection.Credentials.OnePasswordMode);
            cbHost.PopulateLocalized((OnePasswordWebHostMode value) => value == connection.Credentials.OnePasswordWebHostMode);
            cbRegion.PopulateLocalized((OnePasswordWebEndpoint value) => value == connection.Credentials.OnePasswordWebEndpoint);

            txtUrl.Text             = connection.Credentials.OnePasswordWebUrl;
            chkAccountSettings.Active = connection.Credentials.OnePasswordUseMyAccountSettings;
            txtUsername.Text        = connection.Credentials.OnePasswordUsername;
            txtPassword.Password    = connection.Credentials.OnePasswordDatabasePassword;
            chkAskPassword.Active   = connection.Credentials.OnePasswordAlwaysPromptForPassword;
            txtSecretKey.Password   = connection.Credentials.OnePasswordSecretKey;
            txtTitleWeb.Text        = connection.Credentials.OnePasswordAccountName;
            chkPromptList.Active    = connection.Credentials.PromptForCredential;
            txtDomainSearch.Text    = connection.Credentials.OnePasswordWebDomainField;
            txtUuid.Text            = connection.Credentials.OnePasswordUuid;
        }

        /// <summary>
        /// File and Integrated hide the whole grid, show the not-supported label and return early.
        /// Only Web reaches the group updates below.
        /// </summary>
        private void OnModeChange(object sender, EventArgs args)
        {
            var mode = Mode;

            if (mode == OnePasswordModeType.File || mode == OnePasswordModeType.Integrated)
            {
                grid.Visible = false;
                lblFeatureNotSupported.Visible = true;
                return;
            }

            grid.Visible = true;
            lblFeatureNotSupported.Visible = false;
            sgWeb.Widgets.ForEach(widget => widget.Visible = mode == OnePasswordModeType.Web);
            sgIntegrated.Widgets.ForEach(widget => widget.Visible = mode == OnePasswordModeType.Integrated);
            // Re-applies the dependent widget states for the new mode; the handlers ignore their
            // sender, so null is passed.
            OnDatabaseChange(null, EventArgs.Empty);
            OnUseAccountSettingsToggle(null, EventArgs.Empty);
            OnHostChange(null, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the URL group only for a custom web host and the region group only for
        /// default-region hosting, both only in Web mode. With no active host row, nothing changes.
        /// </summary>
        private void OnHostChange(object sender, EventArgs args)
        {
            if (!cbHost.GetActiveIter(out var iter)) { return; }
            var host = (OnePasswordWebHostMode)storeHost.GetValue(iter, 1);
            var mode = Mode;
            sgUrl.Widgets.ForEach(widget =>
                widget.Visible = host == OnePasswordWebHostMode.CustomWeb && mode == OnePasswordModeType.Web);
            sgRegion.Widgets.ForEach(widget =>
                widget.Visible = host == OnePasswordWebHostMode.DefaultAccountRegion && mode == OnePasswordModeType.Web);
                
        }

        private void OnDatabaseChange(object sender, EventArgs args)
        {
            // Enabled only while list prompting is off and either Web mode is active or a database
            // path is set. For example, Web mode with prompting off and an empty path gives true.
            butTitleIntegrated.Sensitive = !chkPromptList.Active && (Mode == OnePasswordModeType.Web || !string.IsNullOrEmpty(txtDatabase.Text));
        }

        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            // Disabled only in Web mode while the account-settings checkbox is on; in any other
            // mode these widgets stay enabled.
            sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = Mode != OnePasswordModeType.Web || !chkAccountSettings.Active);
        }

        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            sgPassword.Widgets.ForEach(widget => widget.Sensitive = !chkAskPassword.Active);
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // Both title entries and the web browse button follow list prompting alone. The
            // integrated button also needs a database path, whatever the mode.
            txtTitleIntegrated.Sensitive = txtTitleWeb.Sensitive = !chkPromptList.Active;
            butTitleIntegrated.Sensitive = !chkPromptList.Active && !string.IsNullOrEmpty(txtDatabase.Text);
            butTitleWeb.Sensitive = !chkPromptList.Active;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // Keeps the current password when the generator returns null or empty.
            txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }

        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            // Chooses a folder, not a file, starting in the user's home directory. Cancel or a
            // blank name leaves the path unchanged, and Destroy runs in both cases.
            var fileChooser = new FileChooserDialog(string.Empty,
                UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Ok);
            fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (fileChooser.Run() == (int)ResponseType.Ok)
            {
                if (!string.IsNullOrWhiteSpace(fileChooser.Filename))
                {
                    txtDatabase.Text = fileChooser.Filename;
                }
            }
            fileChooser.Destroy();
        }

        /// <summary>
        /// Opens a keychain at the typed path, passing the password only when always-ask is off and
        /// a password is present. A missing file or directory shows an error and stops; other
        /// exceptions are not caught here.
        /// </summary>
        private void OnBrowseKeyItem(object sender, EventArgs args)
        {
            Keychain keychain;
            var path = txtDatabase.Text;
            ISelectOnePasswordEntryResult results;
            if (chkAskPassword.Active || string.IsNullOrEmpty(txtPassword.Password))
            {
                try
                {
                    keychain = OnePasswordService.GetKeyChain(path);
                }
                catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                {
                    UIManager.ShowErrorMessage(MsgResources.OnePasswordUnableToOpenVaultPleaseMakeSureYourSettingsAreValid);
                    return;
                }
            }
            else
            {
                try
                {
                    keychain = OnePasswordService.GetKeyChain(path, txtPassword.Password);
                }
                catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                {
                    UIManager.ShowErrorMessage(MsgResources.OnePasswordUnableToOpenVaultPleaseMakeSureYourSettingsAreValid);
                    return;
                }
            }

            // A null keychain ends the browse without a message.
            if (keychain == null)
            {
                return;
            }

            results = UIService.ShowSelectOnePasswordEntry(path, keychain);
            if (results.Canceled)
            {
                return;
            }

            // The picked name and uuid go into the form only; Save later writes the uuid to the
            // connection.
            txtTitleIntegrated.Text = results.Name;
            txtUuid.Text = results.UuId;
        }

        /// <summary>
        /// Takes the sign-in values from the shared user settings or from the form. It then
        /// resolves region, uuid and host, opens a session and lets the user pick an account.
        /// </summary>
        private void OnBrowseVaults(object sender, EventArgs args)
        {
            string username, password, secretKey;

            if (chkAccountSettings.Active)
            {
                // If any of the three shared values is empty, the account settings dialog is
                // shown; a false result aborts, and the values are read only after it returns.
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordUsername) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordPassword) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordSecretKey))
                {
                    if (!UIService.ShowOnePasswordMyAccountSettings())
                    {
                        return;
                    }
                }

                username = DataSourceManager.UserSettings.OnePasswordUsername;
                password = DataSourceManager.UserSettings.OnePasswordPassword;
                secretKey = DataSourceManager.UserSettings.OnePasswordSecretKey;
            }
            else
            {
                username = txtUsername.Text;
                secretKey = txtSecretKey.Password;

                // With always-ask, the password is prompted for now and is never put into the
                // form.
                if (chkAskPassword.Active)
                {
                    password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge);
                }
                else
                {
                    password = txtPassword.Password;
                }
            }

            // A region row must be active even for custom-URL hosting, because it is checked
            // before the host.
            if (!cbRegion.GetActiveIter(out var region)) { return; };
            var endpoint = (OnePasswordWebEndpoint)storeRegion.GetValue(region, 1);

            // A blank uuid is generated and written back so that Save stores the same value used
            // for this session.
            var uuid = txtUuid.Text;
            if (string.IsNullOrWhiteSpace(uuid))
            {
                uuid = PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid();
                txtUuid.Text = uuid;
            }
            if (!cbHost.GetActiveIter(out var iter)) { return; }
            Session session = null;
            
            switch ((OnePasswordWebHostMode)storeHost.GetValue(iter, 1))
            {
                case OnePasswordWebHostMode.DefaultAccountRegion:
                    session = OnePasswordManager.Initialize(username, password, secretKey, uuid, endpoint);
                    if (session == null)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword), false);
                        return;
                    }
                    break;
                // Custom web hosting needs a URL. The endpoint read above is not used in this
                // branch.
                case OnePasswordWebHostMode.CustomWeb:
                    if (string.IsNullOrEmpty(txtUrl.Text))
                    {
                        UIService.ShowErrorMessage(MsgResources.TheUrlIsRequired, false);
                        return;
                    }
                    session = OnePasswordManager.Initialize(username, password, secretKey, uuid, txtUrl.Text);
                    if (session == null)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword), false);
                        return;
                    }
                    break;
            }

            // On confirmation the account name goes to the form, while the account id and vault id
            // are written straight into the connection, independent of Save.
            var results = UIService.ShowSelectOnePasswordWebEntry(OnePasswordManager.Vaults, session);
            if (!results.Canceled)
            {
                txtTitleWeb.Text = results.Account.Name;
                connection.Credentials.OnePasswordAccountId = results.Account.Id;
                connection.Credentials.OnePasswordVaultID = results.VaultID;
            }
        }
        #endregion
    }
}
