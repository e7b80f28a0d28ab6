/*
 * Edits a plain username/password credential: username, domain, password, a mnemonic text and a
 * flag to ask for the password each time. The constructor binds the builder widgets, wraps the
 * password field and its hide button, attaches a strength indicator and loads the stored values.
 * Save copies every field into credentialsConnection.Credentials without any validation and always
 * returns true.
 */
using System;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Client.Helpers;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(DefaultCredentialResolverConnectionTypeDescriptor))]
    public class UsernamePasswordCredentialSettingsView : BaseConnectionSettingsView
    {
        #pragma warning disable 649

        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly Button butPasswordGenerator;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtMnemonicPassword;

        #pragma warning restore 649

        private readonly Controls.PasswordEntry txtPassword;

        /// <summary>
        /// Shows the strength of the current password; OnPasswordChanged refreshes it from
        /// txtPassword.
        /// </summary>
        private readonly Controls.PasswordStrengthEntry passwordStrength;

        private readonly Connection credentialsConnection;

        public UsernamePasswordCredentialSettingsView(Connection credentialsConnection)
                : this(credentialsConnection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/UsernamePasswordCredentialSettingsView.cs")) { }

        private UsernamePasswordCredentialSettingsView(Connection credentialsConnection, Builder builder) 
                : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.credentialsConnection = credentialsConnection;

            // The hide button is wrapped as a visibility toggle and then passed to the password
            // entry as its button.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));
            this.txtPassword = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butHidePassword") as Button)
            {
                TouchConnection = this.credentialsConnection
            };

            this.passwordStrength = new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"));

            LoadSettings(credentialsConnection);
        }

        public override bool Save()
        {
            this.credentialsConnection.Credentials.UserName = txtUsername.Text;
            this.credentialsConnection.Credentials.Domain = txtDomain.Text;
            this.credentialsConnection.Credentials.Password = txtPassword.Password;
            this.credentialsConnection.Credentials.MnemonicPassword = txtMnemonicPassword.Text;
            this.credentialsConnection.Credentials.PromptForPassword = chkAlwaysAskPassword.Active;

            // Saving never fails here, so empty fields are stored as they are.
            return true;
        }

        private void LoadSettings(Connection connection)
        {
			txtUsername.Text = connection.Credentials.UserName;
			txtDomain.Text = connection.Credentials.Domain;
			txtPassword.Password = connection.Credentials.Password;
			txtMnemonicPassword.Text = connection.Credentials.MnemonicPassword;
			chkAlwaysAskPassword.Active = connection.Credentials.PromptForPassword;

			// Called directly so the password widgets' sensitivity matches the loaded checkbox
			// state, whether or not the toggle signal fired.
			OnAlwaysAskPassword(this, EventArgs.Empty);
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            // An empty or null result keeps the current password.
            string password = UIManager.ShowPasswordGenerator(true, null);
            txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }

        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            // While the password is asked at every connection, the password field, its hide button
            // and the generator button are all disabled. Save still writes the password field's
            // value.
            butHidePassword.Sensitive = !chkAlwaysAskPassword.Active;
            butPasswordGenerator.Sensitive = !chkAlwaysAskPassword.Active;
            txtPassword.Sensitive = !chkAlwaysAskPassword.Active;
        }

        private void OnPasswordChanged(object sender, EventArgs args)
        {
            this.passwordStrength.SetPasswordStrength(txtPassword.Password);
        }
    }
}
