/*
 * Edits the settings a connection uses to fetch a credential from a password manager reached with
 * an email, a password and a master password. The constructor loads the stored values into the
 * controls and into two ID fields. OnBrowseCredentials signs in and lets the user pick an account
 * and a credential. Save validates the form and writes everything back to the connection's
 * Credentials. The picked IDs are kept in selectedAccountID and selectedCredentialID and reach the
 * connection only through Save. A policy can turn off my-account settings, which hides that
 * checkbox and forces its value off both on load and on save.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using PasswordManagerAccess.Kaspersky;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Ties this view to KasperskyCredentialResolverConnectionTypeDescriptor. It is a Notebook
    /// implementing ISettingPage rather than a BaseConnectionSettingsView.
    /// </summary>
    [EditorForTypeDescriptor(typeof(KasperskyCredentialResolverConnectionTypeDescriptor))]
    public class KasperskyCredentialSettingsView : Notebook, ISettingPage
    {
        /// <summary>
        /// Filled by builder.Autoconnect from the UI objects with matching names.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkUseMyAccountSettings;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Button butPasswordVisibility;
        [Builder.Object] private readonly CheckButton chkAskPassword;
        [Builder.Object] private readonly Button butMasterPasswordVisibility;
        [Builder.Object] private readonly CheckButton chkAskMasterPassword;
        [Builder.Object] private readonly Entry txtCredentials;
        [Builder.Object] private readonly Button butBrowseCredentials;
        [Builder.Object] private readonly CheckButton chkPromptWithList;

        private readonly PasswordEntry txtPassword;
        private readonly PasswordEntry txtMasterPassword;
        private readonly Connection credentialsConnection;

        /// <summary>
        /// IDs of the picked account and credential. They are loaded from the connection, replaced
        /// by OnBrowseCredentials and cleared by Save when prompt-with-list is on.
        /// </summary>
        private string selectedAccountID;
        private string selectedCredentialID;

        public KasperskyCredentialSettingsView(Connection credentialsConnection)
            : this(
                credentialsConnection, BuilderHelper.CreateBuilder(
                    "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/KasperskyCredentialSettingsView.cs"))
        {
        }

        private KasperskyCredentialSettingsView(Connection credentialsConnection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect runs first so that the fields are set before any line below reads them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.credentialsConnection = credentialsConnection;

            // The helpers are not kept in fields. The password entries must exist before the loads
            // below write to them.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butPasswordVisibility);
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtPassword);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butMasterPasswordVisibility"));
            txtMasterPassword = new PasswordEntry(builder.GetRawOwnedObject("txtMasterPassword"), butMasterPasswordVisibility);

            // When policy disables my-account settings, the box is hidden and loaded as off,
            // whatever the connection stored.
            chkUseMyAccountSettings.Visible = !PolicyManager.Policy.DisableMyAccountSettings;

            chkUseMyAccountSettings.Active = this.credentialsConnection.Credentials.KasperskyUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings;
            this.txtEmail.Text = this.credentialsConnection.Credentials.KasperskyEmail;
            this.txtPassword.Password = this.credentialsConnection.Credentials.KasperskyPassword;
            this.chkAskPassword.Active = this.credentialsConnection.Credentials.KasperskyAlwaysPromptForPassword;
            this.txtMasterPassword.Password = this.credentialsConnection.Credentials.KasperskyMasterPassword;
            this.chkAskMasterPassword.Active = this.credentialsConnection.Credentials.KasperskyAlwaysPromptForMasterPassword;
            this.txtCredentials.Text = this.credentialsConnection.Credentials.KasperskyAccountName;
            this.selectedAccountID = this.credentialsConnection.Credentials.KasperskyAccountID;
            this.selectedCredentialID = this.credentialsConnection.Credentials.KasperskyCredentialID;
            this.chkPromptWithList.Active = this.credentialsConnection.Credentials.KasperskyAlwaysPromptWithList;
        }

        /// <summary>
        /// Checks the email, password and master password only for a direct login, and checks each
        /// password only when it is not to be asked. It fails at the first problem with a message
        /// and leaves the connection unchanged.
        /// </summary>
        public bool Save()
        {
            if (!this.chkUseMyAccountSettings.Active && string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }

            // For example, my-account off, an empty password and ask-password off fails here; the
            // same case with ask-password on passes.
            if (!this.chkUseMyAccountSettings.Active && string.IsNullOrEmpty(this.txtPassword.Password) && !this.chkAskPassword.Active)
            {
                UIManager.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
                return false;
            }

            if (!this.chkUseMyAccountSettings.Active && string.IsNullOrEmpty(this.txtMasterPassword.Password) && !this.chkAskMasterPassword.Active)
            {
                UIManager.ShowValidationMessage(MsgResources.TheMasterPasswordIsRequired);
                return false;
            }

            // An account and credential pick is required unless the list is shown at every use.
            if (string.IsNullOrEmpty(this.selectedAccountID) || string.IsNullOrEmpty(this.selectedCredentialID))
            {
                if (!this.chkPromptWithList.Active)
                {
                    UIManager.ShowErrorMessage(MsgResources.YouMustSelectACredentialEntry, null);
                    return false;
                }
            }

            // The policy is applied again, so a stored true does not survive a disabled policy.
            credentialsConnection.Credentials.KasperskyUseMyAccountSettings = chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings;

            // With my-account settings, the direct-login fields are cleared first, so only empty
            // values and false flags are stored.
            if (this.credentialsConnection.Credentials.KasperskyUseMyAccountSettings)
            {
                this.txtEmail.Text = string.Empty;
                this.txtPassword.Password = string.Empty;
                this.chkAskPassword.Active = false;
                this.txtMasterPassword.Password = string.Empty;
                this.chkAskMasterPassword.Active = false;
            }

            this.credentialsConnection.Credentials.KasperskyEmail = this.txtEmail.Text;
            this.credentialsConnection.Credentials.KasperskyPassword = this.txtPassword.Password;
            this.credentialsConnection.Credentials.KasperskyAlwaysPromptForPassword = this.chkAskPassword.Active;
            this.credentialsConnection.Credentials.KasperskyMasterPassword = this.txtMasterPassword.Password;
            this.credentialsConnection.Credentials.KasperskyAlwaysPromptForMasterPassword = this.chkAskMasterPassword.Active;
            this.credentialsConnection.Credentials.KasperskyAlwaysPromptWithList = this.chkPromptWithList.Active;

            // With prompt-with-list on, any picked entry is dropped, so the connection stores no
            // fixed entry.
            if (this.credentialsConnection.Credentials.KasperskyAlwaysPromptWithList)
            {
                this.selectedAccountID = string.Empty;
                this.selectedCredentialID = string.Empty;
                this.txtCredentials.Text = string.Empty;
            }

            this.credentialsConnection.Credentials.KasperskyAccountName = this.txtCredentials.Text;
            this.credentialsConnection.Credentials.KasperskyAccountID = this.selectedAccountID;
            this.credentialsConnection.Credentials.KasperskyCredentialID = this.selectedCredentialID;

            return true;
        }

        /// <summary>
        /// Gathers the login details, signs in through KasperskyManager, shows the picker and keeps
        /// the picked IDs in fields. Nothing reaches the connection until Save.
        /// </summary>
        private void OnBrowseCredentials(object sender, EventArgs args)
        {
            string email;
            string password;
            string masterPassword;

            // On the my-account path only the email is checked. If it is empty the my-account
            // dialog is shown, and cancelling it ends the handler; the values are read after the
            // dialog.
            if (this.chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.KasperskyEmail))
                {
                    if (!UIService.ShowKasperskyMyAccountSettings())
                    {
                        return;
                    }
                }

                email = DataSourceManager.UserSettings.KasperskyEmail;
                password = DataSourceManager.UserSettings.KasperskyPassword;
                masterPassword = DataSourceManager.UserSettings.KasperskyMasterPassword;
            }
            else
            {
                email = this.txtEmail.Text;
                password = this.txtPassword.Password;
                masterPassword = this.txtMasterPassword.Password;
                // Each ask flag prompts now, and an empty answer ends the handler before any
                // sign-in is attempted.
                if (this.chkAskPassword.Active)
                {
                    password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge);
                    if (string.IsNullOrEmpty(password))
                    {
                        return;
                    }
                }

                if (this.chkAskMasterPassword.Active)
                {
                    masterPassword = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge, UIResources.lblMasterPassword);
                    if (string.IsNullOrEmpty(masterPassword))
                    {
                        return;
                    }
                }
            }

            // A failed sign-in shows a general message and keeps the current pick.
            if (!KasperskyManager.Initialize(email, password, masterPassword))
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager));
                return;
            }

            var result = UIService.ShowSelectKasperskyPasswordManagerEntry();
            // Cancelling the picker keeps the previous selection.
            if (result.Canceled)
            {
                return;
            }

            var account = result.SelectedAccount;
            var credentials = result.SelectedCredentials;

            string displayInfo = account.Name + "\\" + (!string.IsNullOrEmpty(credentials.Name) ? credentials.Name : credentials.Username);
            if (!string.IsNullOrEmpty(account.Folder))
            {
                displayInfo = account.Folder + "\\" + displayInfo;
            }

            this.txtCredentials.Text = displayInfo;
            this.selectedAccountID = account.Id;
            this.selectedCredentialID = credentials.Id;
        }

        private void OnUseMyAccountSettingsToggle(object sender, EventArgs args)
        {
            // My-account disables the email field and both ask boxes. Each password entry stays
            // usable only if my-account is off and its own ask box is off.
            chkAskPassword.Sensitive = chkAskMasterPassword.Sensitive = txtEmail.Sensitive = !chkUseMyAccountSettings.Active;
            this.txtPassword.Sensitive = butPasswordVisibility.Sensitive = !chkUseMyAccountSettings.Active && !chkAskPassword.Active;
            this.txtMasterPassword.Sensitive = butMasterPasswordVisibility.Sensitive = !chkUseMyAccountSettings.Active && !chkAskMasterPassword.Active;
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // Looks only at the ask box, not at the my-account box.
            this.txtPassword.Sensitive = butPasswordVisibility.Sensitive = !chkAskPassword.Active;
        }

        private void OnAlwaysAskMasterPasswordToggle(object sender, EventArgs args)
        {
            // Like the password handler, but for the master password entry and its button.
            this.txtMasterPassword.Sensitive = butMasterPasswordVisibility.Sensitive = !chkAskMasterPassword.Active;
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // With the list shown at every use, the pick controls are disabled, and Save clears
            // any earlier pick.
            txtCredentials.Sensitive = butBrowseCredentials.Sensitive = !chkPromptWithList.Active;
        }
    }
}
