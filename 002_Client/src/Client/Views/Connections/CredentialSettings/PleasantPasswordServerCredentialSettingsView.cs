/*
 * Edits the Pleasant Password Server credential settings of one Connection in a GTK form.
 * LoadSettings copies connection.Credentials into the widgets and the credentialID field, and
 * CommitIntoConnection writes them back. Save and the browse, refresh and validate handlers check
 * the form and then commit it. The connection's credentials therefore hold the form values before
 * a reader or the selection dialog runs, even if Save is never called. The toggle handlers only
 * switch widget sensitivity for the account-settings and prompt check boxes.
 */
using Client.Helpers;
using Client.Views.Connections.CredentialSettings;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Daldevel.Utils;
using Client.Views.Controls;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Registered through the attribute as the editor for the Pleasant Password Server credential
    /// resolver descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(PleasantPasswordServerCredentialResolverConnectionTypeDescriptor))]
    public class PleasantPasswordServerCredentialSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object] private readonly CheckButton chkUseAccountSettingsUrl;
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly SpinButton spinPort;
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtCredential;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgAccountSettingsUrl;
        [Builder.Object] private readonly SizeGroup sgCredential;

        private readonly Client.Views.Controls.PasswordEntry txtPassword;
        private readonly Connection connection;

        public PleasantPasswordServerCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {

        }

        /// <summary>
        /// ID of the chosen credential. It has no widget of its own, so it is kept here for
        /// CommitIntoConnection while txtCredential only shows the name.
        /// </summary>
        private string credentialID = string.Empty;

        /// <summary>
        /// Binds the widgets and handlers first, then wires the password entry to its visibility
        /// button and loads the settings.
        /// </summary>
        private PleasantPasswordServerCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtPassword = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };

            LoadSettings();
        }

        /// <summary>
        /// Reports success without doing anything when the credential type is not Pleasant Password
        /// Server. When account settings are used, the URL (with the port reset to 10001), or the
        /// user name and password, are blanked before the commit, so no own values are stored next
        /// to the account flag.
        /// </summary>
        public override bool Save()
        {
            if (connection.Credentials.CredentialType != CredentialResolverConnectionType.PleasantPasswordServer)
                return true;

            if (!ValidateSettings())
                return false;

            if (chkUseAccountSettingsUrl.Active)
            {
                txtUrl.Text = string.Empty;
                spinPort.Value = 10001;
            }

            if (chkUseAccountSettings.Active)
            {
                txtUsername.Text = string.Empty;
                txtPassword.Password = string.Empty;
            }

            CommitIntoConnection();

            return true;
        }

        /// <summary>
        /// Writes every form value into connection.Credentials at once; Save and each server
        /// handler call it, so readers and the picker see unsaved edits.
        /// </summary>
        private void CommitIntoConnection()
        {
            connection.Credentials.UseMyAccountSettingsForHost = chkUseAccountSettingsUrl.Active;
            connection.Credentials.PleasantPasswordServerWebUrl = txtUrl.Text;
            connection.Credentials.PleasantPasswordServerPort = (decimal)spinPort.Value;

            connection.Credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            connection.Credentials.PleasantPasswordServerUserName = txtUsername.Text;
            connection.Credentials.PleasantPasswordServerPassword = txtPassword.Password;
            connection.Credentials.PleasantPasswordServerCredentialID = credentialID;
            connection.Credentials.PleasantPasswordServerCredentialName = txtCredential.Text;

            connection.Credentials.PromptForCredential = chkPromptList.Active;
        }

        private void LoadSettings()
        {
            chkUseAccountSettingsUrl.Active = connection.Credentials.UseMyAccountSettingsForHost;
            txtUrl.Text = connection.Credentials.PleasantPasswordServerWebUrl;
            spinPort.Value = (double)connection.Credentials.PleasantPasswordServerPort;

            chkUseAccountSettings.Active = connection.Credentials.UseMyAccountSettings;
            txtUsername.Text = connection.Credentials.PleasantPasswordServerUserName;
            txtPassword.Password = connection.Credentials.PleasantPasswordServerPassword;
            credentialID = connection.Credentials.PleasantPasswordServerCredentialID;
            txtCredential.Text = connection.Credentials.PleasantPasswordServerCredentialName;

            chkPromptList.Active = connection.Credentials.PromptForCredential;
        }

        /// <summary>
        /// Requires the URL, user name and password unless the matching account-settings box is on.
        /// With partial true it stops before requiring a chosen credential, which lets
        /// OnBrowseCredential run before anything is picked.
        /// </summary>
        private bool ValidateSettings(bool partial = false)
        {
            if (!chkUseAccountSettingsUrl.Active && string.IsNullOrEmpty(txtUrl.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtUsername.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtPassword.Password))
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return false;
            }

            if(partial)
                return true;

            if (!chkPromptList.Active && string.IsNullOrEmpty(credentialID))
            {
                UIService.ShowErrorMessage(MsgResources.CredentialIsRequired);
                return false;
            }

            return true;
        }

        void OnBrowseUrl(object sender, System.EventArgs args)
        {
            TrackingManager.OpenUrl(txtUrl.Text);
        }

        /// <summary>
        /// Needs only the connection values to pass, commits them and shows the picker; a canceled
        /// pick leaves the name and ID unchanged.
        /// </summary>
        void OnBrowseCredential(object sender, System.EventArgs args)
        {
            if (!ValidateSettings(true))
                return;

            CommitIntoConnection();

            var credential = UIService.ShowSelectPleasantPasswordServerEntry(connection.Credentials);

            if (credential.Canceled)
                return;

            txtCredential.Text = credential.Name;
            credentialID = credential.ID;
        }

        /// <summary>
        /// Fetches the stored credential by ID and updates only its shown name. A null answer
        /// leaves the form as it is, and the reader is disposed afterwards.
        /// </summary>
        void OnRefresh(object sender, System.EventArgs args)
        {
            if (!ValidateSettings())
                return;

            CommitIntoConnection();

            using (var reader = new PleasantPasswordServerReader(connection.Credentials))
            {
                var credential = reader.GetCredential(connection.Credentials.PleasantPasswordServerCredentialID);

                if (credential == null)
                    return;

                txtCredential.Text = credential.Name;
            }
        }

        /// <summary>
        /// The reader gets a clone of the committed credentials. On success, boxes covered by
        /// account settings are filled from the user settings, and a full ValidateSettings must
        /// still pass before the success message. Otherwise control falls through to show
        /// reader.LastError, if there is one.
        /// </summary>
        void OnValidate(object sender, System.EventArgs args)
        {
            if (!ValidateSettings())
                return;

            CommitIntoConnection();

            var reader = new PleasantPasswordServerReader(connection.Credentials.Clone());
            if (reader.Validate())
            {
                if (chkUseAccountSettings.Active)
                {
                    txtUsername.Text = DataSourceService.UserSettings.PleasantPasswordServerUserName;
                    txtPassword.Password = DataSourceService.UserSettings.PleasantPasswordServerPassword;
                }

                if (chkUseAccountSettingsUrl.Active)
                {
                    txtUrl.Text = DataSourceService.UserSettings.PleasantPasswordServerWebUrl;
                    spinPort.Value = (int)DataSourceService.UserSettings.PleasantPasswordServerPort;
                }

                if (ValidateSettings())
                {
                    UIService.ShowMessage(MsgResources.ValidationSuccessful);
                    return;
                }
            }

            if (reader.LastError == null)
                return;

            UIService.ShowErrorMessage(reader.LastError.Message);
        }

        /// <summary>
        /// Only a non-empty generated password replaces the current one.
        /// </summary>
        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);

            if(!string.IsNullOrEmpty(password))
                txtPassword.Password = password;
        }

        /// <summary>
        /// Each of the three toggle handlers disables the widgets of its size group while the
        /// matching check box is on.
        /// </summary>
        private void OnPromptWithListToggle(object sender, System.EventArgs args)
        {
            sgCredential.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        private void OnAccountSettingsToggle(object sender, System.EventArgs args)
        {
            sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettings.Active);
        }

        private void OnAccountSettingsUrlToggle(object sender, System.EventArgs args)
        {
            sgAccountSettingsUrl.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettingsUrl.Active);
        }
    }
}
