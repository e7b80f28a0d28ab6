/*
 * Edits the Keeper credential fields of one connection in a GTK panel. The constructor fills the
 * builder-bound widgets, wraps the password entry and copies the connection's Credentials values
 * into the widgets. Save copies them back, and blanks the password first when always-ask is
 * checked. Browsing saves first, then takes a username and password from the user's own settings,
 * a prompt or the stored values, and fetches records through KeeperManager.GetAccounts. The title
 * and uid of the record picked in a selection window are then written to the connection, while the
 * checkbox handlers switch which inputs can be edited.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using KeeperSecurity.Vault;
using static Client.Helpers.BuilderHelper;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(KeeperCredentialResolverConnectionTypeDescriptor))]
    public class KeeperCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Widgets

        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly Button butBrowseCredentials;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly Entry txtCredentials;
        [Builder.Object] private readonly Entry txtEmail;
        /// <summary>
        /// Not bound by the builder: the constructor builds it around the raw entry widget and the
        /// reveal button.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        #endregion

        private readonly Connection credentialsConnection;

        public KeeperCredentialSettingsView(Connection credentialsConnection)
            : this(credentialsConnection, CreateBuilder())
        {
        }

        /// <summary>
        /// The public constructor passes a fresh builder, and its MainWidget becomes the root
        /// widget of this view. Autoconnect has to run before anything else, because it fills the
        /// [Builder.Object] fields and hooks up the On... handlers used below.
        /// </summary>
        private KeeperCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            // The visibility button is created only for its effect on the widget, and no reference
            // to it is kept.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), this.butHidePassword) { TouchConnection = credentialsConnection };

            this.credentialsConnection = credentialsConnection;

            this.LoadSettings(credentialsConnection);
        }

        /// <summary>
        /// With always-ask checked, KeeperPassword is stored as an empty string, so no password
        /// stays with the connection. This always returns true.
        /// </summary>
        public override bool Save()
        {
            if (this.chkAlwaysAskPassword.Active)
                this.txtPassword.Password = string.Empty;

            return this.CommitChanges();
        }

        /// <summary>
        /// Writes every edited field back into the connection's Credentials. KeeperAccountId is not
        /// set here; only the browse handler sets it.
        /// </summary>
        private bool CommitChanges()
        {
            this.credentialsConnection.Credentials.KeeperUseMyAccountSettings = this.chkUseMyAccount.Active;
            this.credentialsConnection.Credentials.KeeperUsername = this.txtEmail.Text;
            this.credentialsConnection.Credentials.KeeperPassword = this.txtPassword.Password;
            this.credentialsConnection.Credentials.KeeperAlwaysPromptForPassword = this.chkAlwaysAskPassword.Active;
            this.credentialsConnection.Credentials.KeeperAccountName = this.txtCredentials.Text;
            this.credentialsConnection.Credentials.KeeperAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            this.chkUseMyAccount.Active = connection.Credentials.KeeperUseMyAccountSettings;
            this.txtEmail.Text = connection.Credentials.KeeperUsername;
            this.txtPassword.Password = connection.Credentials.KeeperPassword;
            this.chkAlwaysAskPassword.Active = connection.Credentials.KeeperAlwaysPromptForPassword;
            this.txtCredentials.Text = connection.Credentials.KeeperAccountName;
            this.chkAlwaysPromptWithList.Active = connection.Credentials.KeeperAlwaysPromptWithList;
        }

        /// <summary>
        /// Save runs first so that the Credentials values read below match the widgets. For
        /// example, with use-my-account off and always-ask on, the username comes from the email
        /// entry and the password from the login prompt.
        /// </summary>
        private void OnBrowseCredentials(object sender, EventArgs args)
        {
            if (!this.Save())
                return;

            string password = string.Empty;
            string username = string.Empty;

            if (this.credentialsConnection.Credentials.KeeperUseMyAccountSettings)
            {
                // If the user-level username or password is empty, the account settings dialog is
                // shown, and a false result cancels browsing. Afterwards the values are read again
                // without a second check.
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.KeeperUsername) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.KeeperPassword))
                {
                    if (!UIService.ShowKeeperMyAccountSettings())
                        return;
                }

                username = DataSourceManager.UserSettings.KeeperUsername;
                password = DataSourceManager.UserSettings.KeeperPassword;
            }
            else
            {
                username = this.credentialsConnection.Credentials.KeeperUsername;

                if (this.credentialsConnection.Credentials.KeeperAlwaysPromptForPassword)
                {
                    password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, ImageResources.DashboardKeeperLarge);
                }
                else
                {
                    password = this.credentialsConnection.Credentials.KeeperPassword;
                }
            }

            VaultOnline vault;
            KeeperRecord[] credentials;

            // Any exception from GetAccounts ends browsing with no message, and so does a null
            // vault or null record array.
            try
            {
                (vault, credentials) = KeeperManager.GetAccounts(username, password);
            }
            catch (Exception)
            {
                return;
            }

            if (vault == null || credentials == null) 
                return;

            // Only an OK response writes the chosen record's Title and Uid to the connection and
            // updates the text field to match. Destroy is called before the using block disposes
            // the window.
            using (var select = new SelectKeeperCredentialsWindow(vault, credentials, username, password))
            {
                if (select.Run() == (int)ResponseType.Ok)
                {
                    this.credentialsConnection.Credentials.KeeperAccountName = select.KeeperRecordCredentials.Title;
                    this.credentialsConnection.Credentials.KeeperAccountId = select.KeeperRecordCredentials.Uid;
                    this.txtCredentials.Text = this.credentialsConnection.Credentials.KeeperAccountName;
                }

                select.Destroy();
            }
        }

        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            // While always-ask is checked, the stored-password entry and its reveal button cannot
            // be edited.
            this.butHidePassword.Sensitive = this.txtPassword.Sensitive = !this.chkAlwaysAskPassword.Active;
        }

        /// <summary>
        /// While always-prompt-with-list is checked, no fixed record can be chosen, so the browse
        /// button and record field are disabled.
        /// </summary>
        private void OnAlwaysPromptList(object sender, EventArgs args)
        {
            this.butBrowseCredentials.Sensitive = this.txtCredentials.Sensitive = !this.chkAlwaysPromptWithList.Active;
        }

        private void OnUseMyCredentials(object sender, EventArgs args)
        {
            this.txtEmail.Sensitive = !this.chkUseMyAccount.Active;
            // Using the own account makes the per-connection login fields irrelevant, so they are
            // disabled together. The record fields stay available for browsing.
            this.butHidePassword.Sensitive = this.txtPassword.Sensitive = this.chkAlwaysAskPassword.Sensitive = !this.chkUseMyAccount.Active;
            this.chkAlwaysPromptWithList.Sensitive = true;
            // Applies the same rule as OnAlwaysPromptList again, so the record widgets match the
            // list checkbox after this handler runs.
            this.butBrowseCredentials.Sensitive = this.txtCredentials.Sensitive = !this.chkAlwaysPromptWithList.Active;
        }
    }
}
