/*
 * Edits the settings of a TeamPass credential entry: host, API key, username and a chosen account.
 * Options let the user rely on personal credentials or always pick the account from a list. The
 * constructor binds the builder widgets, wraps the key field in a PasswordEntry with a visibility
 * button, and copies the stored values in through LoadSettings. Save checks the fields in a fixed
 * order, stops at the first missing one with a warning, and only then copies everything into
 * connection.Credentials. OnBrowseAccount looks up an account using the values currently typed,
 * not the saved ones.
 */
using System;
using Client.Views.Controls;
using Client.Windows.Select;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using UI = Client.Helpers.BuilderHelper;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The attribute ties this view to the TeamPass credential resolver type descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(TeamPassCredentialResolverConnectionTypeDescriptor))]
    public class TeamPassCredentialSettingsView : BaseConnectionSettingsView
    {
        #pragma warning disable 649

        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly CheckButton chkUsePersonalCredentials;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Entry txtAccountID;
        [Builder.Object] private readonly Button butBrowseAccount;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;

        #pragma warning restore 649

        /// <summary>
        /// Built in code rather than bound by Builder.Object, so it is assigned in the constructor
        /// after Autoconnect.
        /// </summary>
        private readonly Controls.PasswordEntry txtKey;

        private readonly Connection connection;

        public TeamPassCredentialSettingsView(Connection connection) 
                : this(connection, UI.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/TeamPassCredentialSettingsView.cs")) { }

        private TeamPassCredentialSettingsView(Connection connection, Builder builder) 
                : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            UI.Translate(this);

            this.connection = connection;

            // Wraps the raw visibility button object; the same button is then handed to the key
            // entry below.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butKeyVisibility"));
            this.txtKey = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtKey"), builder.GetObject("butKeyVisibility") as Button)
            {
                TouchConnection = this.connection
            };
            
            // LoadSettings runs last because it sets txtKey.Password, so txtKey must already
            // exist.
            this.LoadSettings();
        }

        public override bool Save()
        {
            if (string.IsNullOrEmpty(txtHost.Text))
            {
                UIManager.ShowWarningMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // The API key is required only when personal credentials are not used.
            if (!chkUsePersonalCredentials.Active && string.IsNullOrEmpty(txtKey.Password))
            {
                UIManager.ShowWarningMessage(MsgResources.TheAPIKeyIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                UIManager.ShowWarningMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            // An account is required unless the user will choose one from a list at connect time.
            if (!chkPromptList.Active && string.IsNullOrEmpty(txtAccount.Text))
            {
                UIManager.ShowWarningMessage(MsgResources.AccountIsRequired);
                return false;
            }

            // With prompt-with-list on, the account name and ID are blanked first, so empty
            // strings are what get stored.
            if (chkPromptList.Active)
                txtAccount.Text = txtAccountID.Text = string.Empty;

            this.connection.Credentials.TeamPassHost = txtHost.Text;
            this.connection.Credentials.TeamPassApiKey = txtKey.Password;
            this.connection.Credentials.TeamPassUsePersonalCredential = chkUsePersonalCredentials.Active;
            this.connection.Credentials.TeamPassUsername = txtUsername.Text;
            this.connection.Credentials.TeamPassAccount = txtAccount.Text;
            this.connection.Credentials.TeamPassAccountID = txtAccountID.Text;
            this.connection.Credentials.TeamPassAlwaysPromptWithList = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtHost.Text = this.connection.Credentials.TeamPassHost;
            txtKey.Password = this.connection.Credentials.TeamPassApiKey;
            chkUsePersonalCredentials.Active = this.connection.Credentials.TeamPassUsePersonalCredential;
            txtUsername.Text = this.connection.Credentials.TeamPassUsername;
            // Null stored values appear as empty fields.
            txtAccount.Text = this.connection.Credentials.TeamPassAccount ?? string.Empty;
            txtAccountID.Text = this.connection.Credentials.TeamPassAccountID ?? string.Empty;
            chkPromptList.Active = this.connection.Credentials.TeamPassAlwaysPromptWithList;
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // Browsing for a fixed account is disabled while the list prompt is on.
            butBrowseAccount.Sensitive = !chkPromptList.Active;
        }

        private void OnAccountSettingsToggle(object sender, EventArgs args)
        {
            // Every widget in the sgAccountSettings size group is disabled while personal
            // credentials are on, and enabled otherwise.
            sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = !chkUsePersonalCredentials.Active);
        }

        private void OnBrowseAccount(object sender, EventArgs args)
        {
            ITeamPassCredentialSelectionResult result = 
                UIService.ShowTeamPassCredentialsSelection(txtHost.Text, txtKey.Password, txtUsername.Text, chkUsePersonalCredentials.Active);

            // On cancel, both account fields keep their previous text.
            if (result.Cancel)
                return;

            txtAccount.Text = result.AccountName;
            txtAccountID.Text = result.AccountID;
        }
    }
}
