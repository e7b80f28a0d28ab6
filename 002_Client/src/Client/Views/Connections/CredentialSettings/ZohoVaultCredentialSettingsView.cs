/*
 * Edits a Zoho Vault credential entry: email, password, passphrase and a chosen account. Options
 * let the user enter the password at connect time and always pick the account from a list. The
 * constructor binds the builder widgets, wraps the password and passphrase fields with their own
 * visibility buttons, and loads the stored values. ValidateCredentials is shared by Save and
 * OnBrowseAccount, so both enforce the same email, password and passphrase rules. The account ID
 * has no widget: OnBrowseAccount writes it straight into connection.Credentials and shows only the
 * name, while Save writes the remaining fields.
 */
using System;
using Client.Views.Controls;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using PasswordManagerAccess.ZohoVault;
using Client.Helpers;

namespace Client.Views.Connections.CredentialSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Registers this view as the editor for the Zoho Vault credential resolver descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(ZohoVaultCredentialResolverConnectionTypeDescriptor))]
    public class ZohoVaultCredentialSettingsView : BaseConnectionSettingsView
    {
        #pragma warning disable 649

        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly CheckButton chkAskPassword;
        [Builder.Object] private readonly Entry txtAccountName;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgAccount;

        #pragma warning restore 649

        /// <summary>
        /// Both entries are built in code around raw builder widgets, each with its own visibility
        /// button.
        /// </summary>
        private readonly Controls.PasswordEntry txtPassword;
        private readonly Controls.PasswordEntry txtPassphrase;

        private readonly Connection connection;

        public ZohoVaultCredentialSettingsView(Connection connection) 
                : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/ZohoVaultCredentialSettingsView.cs")) { }

        private ZohoVaultCredentialSettingsView(Connection connection, Builder builder) 
                : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPassphraseVisibility"));
            txtPassword = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = this.connection
            };
            txtPassphrase = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassphrase"), builder.GetObject("butPassphraseVisibility") as Button)
            {
                TouchConnection = this.connection
            };

            LoadSettings();
        }

        public override bool Save()
        {
            // Validation stops at the first failure and has already shown its error.
            if (!ValidateCredentials())
                return false;

            if (!chkPromptList.Active && string.IsNullOrEmpty(txtAccountName.Text))
            {
                UIService.ShowErrorMessage(MsgResources.YouMustSelectAnAccount, false);
                return false;
            }

            // When the password is asked at connect time, the typed password is cleared first, so
            // an empty password is stored.
            if (chkAskPassword.Active)
                txtPassword.Password = String.Empty;

            // The account ID is cleared on the credentials directly, since no field holds it.
            if (chkPromptList.Active)
            {
                txtAccountName.Text = String.Empty;
                this.connection.Credentials.ZohoVaultAccountID = String.Empty;
            }

            this.connection.Credentials.ZohoVaultUsername = txtEmail.Text;
            this.connection.Credentials.ZohoVaultPassword = txtPassword.Password;
            this.connection.Credentials.ZohoVaultAlwaysPromptForPassword = chkAskPassword.Active;
            this.connection.Credentials.ZohoVaultPassphrase = txtPassphrase.Password;
            this.connection.Credentials.ZohoVaultAccountName = txtAccountName.Text;
            this.connection.Credentials.ZohoVaultAlwaysPromptWithList = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtEmail.Text = this.connection.Credentials.ZohoVaultUsername;
            txtPassword.Password = this.connection.Credentials.ZohoVaultPassword;
            chkAskPassword.Active = this.connection.Credentials.ZohoVaultAlwaysPromptForPassword;
            txtPassphrase.Password = this.connection.Credentials.ZohoVaultPassphrase;
            txtAccountName.Text = this.connection.Credentials.ZohoVaultAccountName;
            chkPromptList.Active = this.connection.Credentials.ZohoVaultAlwaysPromptWithList;
        }

        /// <summary>
        /// Checks the email, then the password only when it is not asked at connect time, then the
        /// passphrase. Each failure shows its own error and returns false.
        /// </summary>
        private bool ValidateCredentials()
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired, false);
                return false;
            }

            if (!chkAskPassword.Active && string.IsNullOrEmpty(txtPassword.Password))
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired, false);
                return false;
            }

            if (string.IsNullOrEmpty(txtPassphrase.Password))
            {
                UIService.ShowErrorMessage(MsgResources.ThePassphraseIsRequired, false);
                return false;
            }

            return true;
        }


        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            // An empty or null generator result leaves the password unchanged;
            // OnPassphraseGenerator does the same for the passphrase.
            string password = UIManager.ShowPasswordGenerator(true, null);
            txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }

        private void OnPassphraseGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);
            txtPassphrase.Password = !string.IsNullOrEmpty(password) ? password : txtPassphrase.Password;
        }

        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            // Every widget in sgPassword is disabled while ask-password is on.
            sgPassword.Widgets.ForEach(widget => widget.Sensitive = !chkAskPassword.Active);
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // Every widget in sgAccount is disabled while the list prompt is on.
            sgAccount.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        private void OnBrowseAccount(object sender, EventArgs args)
        {
            if (!ValidateCredentials())
                return;

            // With ask-password on, the typed password is replaced by one entered in a login
            // dialog. That password is used only for this browse and is not written to any field.
            string password = txtPassword.Password;
            if (chkAskPassword.Active)
            {
                IZohoLoginResult result = UIService.ShowZohoLogin();
                if (result.Cancel)
                    return;
                password = result.Password;
            }

            // If the vault cannot be initialized with these values, the method returns without
            // opening the selection dialog.
            if (!ZohoVaultService.InitializeVault(txtEmail.Text, password, txtPassphrase.Password))
                return;

            ISelectedZohoVaultEntry zohoEntry = UIService.ShowSelectZohoVaulEntry(txtEmail.Text, password, txtPassphrase.Password);
            if (zohoEntry.Canceled)
                return;

            Account account = zohoEntry.Account;
            if (account == null)
                return;

            // The ID goes into the credentials at once, before Save runs. The name goes to the
            // text field and is stored only by Save.
            this.connection.Credentials.ZohoVaultAccountID = account.Id;
            txtAccountName.Text = account.Name;
        }
    }
}
