/*
 * Edits how a connection gets its credentials through a SecretServerReader, with three lookup
 * methods: prompt at connect time, a fixed secret ID, or a name filter. LoadSettings fills the
 * controls from mConnection.Credentials and chooses the method from which stored fields are set.
 * OnLookUpChange then shows the matching stack page. The chosen secret's ID is kept in mSecretId,
 * set by the browse dialog and verified by CheckSecretServerSecretId, which also fills the
 * template and name entries. Save validates according to the method, contacting the server, then
 * blanks the fields that belong to the other methods and writes everything back. Several handlers
 * build the same temporary CredentialsConnection from the connection controls, passing domain and
 * username through ExpandVariables.
 */
#nullable enable

using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(SecretServerCredentialResolverConnectionTypeDescriptor))]
    public class SecretServerCredentialSettingsView: BaseConnectionSettingsView
    {
        [Builder.Object] private readonly Entry txtURL;
        [Builder.Object] private readonly Entry txtOrganization;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly CheckButton chkUseRadius;
        [Builder.Object] private readonly ComboBox cbLookUp;
        /// <summary>
        /// Column 1 of this store holds the SecretServerCredentialMethod value of each row, read by
        /// Save and OnLookUpChange.
        /// </summary>
        [Builder.Object] private readonly ListStore storeLookUp;
        [Builder.Object] private readonly Stack stack;
        [Builder.Object] private readonly Entry txtTemplate;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Button butTestSettings;
        [Builder.Object] private readonly SizeGroup sgTemplate;
        [Builder.Object] private readonly Entry txtSecretName;
        [Builder.Object] private readonly ComboBox cbMode;
        /// <summary>
        /// Column 1 holds the SecretServerCredentialMode value of each row, read by Save and
        /// OnModeChange.
        /// </summary>
        [Builder.Object] private readonly ListStore storeMode;
        [Builder.Object] private readonly Grid gridMode;
        [Builder.Object] private readonly Entry txtUsernameCredential;
        [Builder.Object] private readonly Entry txtDomainCredential;
        /// <summary>
        /// Not builder-bound; the constructor creates it around the raw entry widget.
        /// </summary>
        private readonly PasswordEntry mTxtPasswordCredential;
        [Builder.Object] private readonly CheckButton chkTrim;
        [Builder.Object] private readonly Entry txtUsernameField;
        [Builder.Object] private readonly Entry txtDomainField;
        [Builder.Object] private readonly Entry txtPasswordField;

        private readonly Connection mConnection;

        public SecretServerCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// ID of the chosen secret as text; no entry displays it, only the template and name it
        /// resolves to.
        /// </summary>
        private string mSecretId = string.Empty;

        private SecretServerCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            mConnection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            // Wraps the raw entry together with the visibility button, with TouchConnection set to
            // the connection being edited.
            mTxtPasswordCredential = new PasswordEntry(builder.GetRawOwnedObject("txtPasswordCredential"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = mConnection
            };

            // Runs last so every widget and the password wrapper exist before values are loaded.
            LoadSettings();
        }

        public override bool Save()
        {
            // With no lookup method selected, Save fails without any message.
            if (!cbLookUp.GetActiveIter(out var iterLookUp))
            {
                return false;
            }

            var method = (SecretServerCredentialMethod) storeLookUp.GetValue(iterLookUp, 1);

            if (string.IsNullOrEmpty(txtURL.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (method == SecretServerCredentialMethod.Name && string.IsNullOrEmpty(txtSecretName.Text))
            {
                UIService.ShowValidationMessage(MsgResources.ASecretNameIsRequired);
                return false;
            }

            // Secret ID mode is validated by the existence check, which also connects and
            // refreshes template and name; every other mode, prompting included, only needs the
            // server to accept a connection.
            if (method == SecretServerCredentialMethod.SecretID && !CheckSecretServerSecretId())
            {
                return false;
            }

            if (method != SecretServerCredentialMethod.SecretID && !CheckSecretServerConnection())
            {
                return false;
            }

            // With account settings in use, the username is blanked before it is stored.
            if (chkUseAccountSettings.Active)
            {
                txtUsername.Text = string.Empty;
            }

            // Blanks the fields of the methods not chosen, so LoadSettings later infers the same
            // method: for example, Name clears mSecretId and keeps the filter, which then reloads
            // as Name; PromptForCredential is true only for PromptCredentials.
            switch (method)
            {
                case SecretServerCredentialMethod.SecretID:
                    txtSecretName.Text = string.Empty;
                    mConnection.Credentials.PromptForCredential = false;
                    break;
                case SecretServerCredentialMethod.Name:
                    txtTemplate.Text = string.Empty;
                    txtName.Text = string.Empty;
                    mSecretId = string.Empty;
                    mConnection.Credentials.PromptForCredential = false;
                    break;
                case SecretServerCredentialMethod.PromptCredentials:
                    txtTemplate.Text = string.Empty;
                    txtName.Text = string.Empty;
                    mSecretId = string.Empty;
                    txtSecretName.Text = string.Empty;
                    mConnection.Credentials.PromptForCredential = true;
                    break;
            }

            mConnection.Credentials.SecretServerWebUrl = txtURL.Text;
            mConnection.Credentials.SecretServerOrganization = txtOrganization.Text;
            mConnection.Credentials.SecretServerDomain = txtDomain.Text;
            mConnection.Credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            mConnection.Credentials.SecretServerUsername = txtUsername.Text;
            mConnection.Credentials.SecretServerUseRadiusPassword = chkUseRadius.Active;

            // The mode is written only when a row is active; otherwise the stored mode is kept.
            if (cbMode.GetActiveIter(out var iterMode))
            {
                mConnection.Credentials.SecretServerCredentialMode = (SecretServerCredentialMode) storeMode.GetValue(iterMode, 1);
            }

            mConnection.Credentials.SecretServerTemplate = txtTemplate.Text;
            mConnection.Credentials.SecretServerName = txtName.Text;
            mConnection.Credentials.SecretServerFilter = txtSecretName.Text;
            mConnection.Credentials.SecretServerPrivateKeyModeUsername = txtUsernameCredential.Text;
            mConnection.Credentials.SecretServerPrivateKeyModeDomain = txtDomainCredential.Text;
            mConnection.Credentials.SecretServerPrivateKeyModePassword = mTxtPasswordCredential.Password;
            mConnection.Credentials.SecretServerTrimMachineDomainAfterFirstDot = chkTrim.Active;
            mConnection.Credentials.SecretServerUsernameField = txtUsernameField.Text;
            mConnection.Credentials.SecretServerDomainField = txtDomainField.Text;
            mConnection.Credentials.SecretServerPasswordField = txtPasswordField.Text;
            mConnection.Credentials.SecretServerSecretId = mSecretId;

            return true;
        }

        private void LoadSettings()
        {
            txtURL.Text = mConnection.Credentials.SecretServerWebUrl;
            txtOrganization.Text = mConnection.Credentials.SecretServerOrganization;
            txtDomain.Text = mConnection.Credentials.SecretServerDomain;
            chkUseAccountSettings.Active = mConnection.Credentials.UseMyAccountSettings;
            chkUseRadius.Active = mConnection.Credentials.SecretServerUseRadiusPassword;
            // An empty stored username falls back to the user-settings username, and account
            // settings are switched on exactly when that fallback is non-empty, overriding the
            // flag loaded just above.
            if (string.IsNullOrEmpty(mConnection.Credentials.SecretServerUsername))
            {
                txtUsername.Text = DataSourceService.UserSettings.SecretServerUsername;
                chkUseAccountSettings.Active = !string.IsNullOrEmpty(DataSourceService.UserSettings.SecretServerUsername);
            }
            else
            {
                txtUsername.Text = mConnection.Credentials.SecretServerUsername;
            }

            // Method choice: prompt flag set, or both secret ID and filter empty, gives
            // PromptCredentials; a secret ID with an empty filter gives SecretID; any non-empty
            // filter without the prompt flag gives Name.
            var lookUp = SecretServerCredentialMethod.Name;

            if (mConnection.Credentials.PromptForCredential
                || (string.IsNullOrEmpty(mConnection.Credentials.SecretServerSecretId) && string.IsNullOrEmpty(mConnection.Credentials.SecretServerFilter)))
            {
                lookUp = SecretServerCredentialMethod.PromptCredentials;
            }
            else if (string.IsNullOrEmpty(mConnection.Credentials.SecretServerFilter))
            {
                lookUp = SecretServerCredentialMethod.SecretID;
            }

            // The predicate marks lookUp as the value to select among the localized enum entries.
            cbLookUp.PopulateLocalized<SecretServerCredentialMethod>((value) => value == lookUp, null);
            txtTemplate.Text = mConnection.Credentials.SecretServerTemplate;
            txtName.Text = mConnection.Credentials.SecretServerName;
            txtSecretName.Text = mConnection.Credentials.SecretServerFilter;
            cbMode.PopulateLocalized<SecretServerCredentialMode>((value) => value == mConnection.Credentials.SecretServerCredentialMode, null);
            txtUsernameCredential.Text = mConnection.Credentials.SecretServerPrivateKeyModeUsername;
            txtDomainCredential.Text = mConnection.Credentials.SecretServerPrivateKeyModeDomain;
            mTxtPasswordCredential.Password = mConnection.Credentials.SecretServerPrivateKeyModePassword;
            chkTrim.Active = mConnection.Credentials.SecretServerTrimMachineDomainAfterFirstDot;
            txtUsernameField.Text = mConnection.Credentials.SecretServerUsernameField;
            txtDomainField.Text = mConnection.Credentials.SecretServerDomainField;
            txtPasswordField.Text = mConnection.Credentials.SecretServerPasswordField;
            mSecretId = mConnection.Credentials.SecretServerSecretId;

        }

        /// <summary>
        /// Returns true only when the server connects and mSecretId names an existing secret,
        /// filling the template and name entries on the way. Each failure shows its own message
        /// after the reader has been disposed, so callers need not report again.
        /// </summary>
        private bool CheckSecretServerSecretId()
        {
            var cred = new CredentialsConnection
            {
                SecretServerWebUrl = txtURL.Text,
                SecretServerOrganization = txtOrganization.Text,
                SecretServerDomain = txtDomain.Text.ExpandVariables(),
                UseMyAccountSettings = chkUseAccountSettings.Active,
                SecretServerUsername = txtUsername.Text.ExpandVariables(),
                SecretServerUseRadiusPassword = chkUseRadius.Active
            };

            using (var server = new SecretServerReader(cred))
            {
                if (!server.Proxy.IsConnected)
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToValidateConnectionSettings, false);
                    return false;
                }

                // An empty mSecretId skips the server lookup and falls through to the
                // choose-an-entry message.
                if (!string.IsNullOrEmpty(mSecretId) && server.Proxy.IsSecretIdExists(mSecretId))
                {
                    txtTemplate.Text = server.Proxy.GetTemplate(mSecretId);
                    txtName.Text = server.Proxy.GetName(mSecretId);
                    return true;
                }

            }

            UIService.ShowErrorMessage(MsgResources.YouHaveToChooseValidEntryInTheDatabase, false);

            return false;
        }

        private bool CheckSecretServerConnection()
        {
            // As in the secret ID check, this passes the RADIUS option. The reader is
            // disposed in finally on both outcomes.
            var server = new SecretServerReader(new CredentialsConnection
                    {
                        SecretServerWebUrl = txtURL.Text,
                        SecretServerOrganization = txtOrganization.Text,
                        SecretServerDomain = txtDomain.Text.ExpandVariables(),
                        UseMyAccountSettings = chkUseAccountSettings.Active,
                        SecretServerUsername = txtUsername.Text.ExpandVariables(),
                        SecretServerUseRadiusPassword = chkUseRadius.Active
                    });

            try
            {
                // A disconnected proxy falls out of the try block, so the error below is shown
                // only after disposal.
                if (server.Proxy.IsConnected)
                {
                    return true;
                }

            }
            finally
            {
                server?.Dispose();
            }

            UIService.ShowErrorMessage(MsgResources.UnableToValidateConnectionSettings, false);

            return false;
        }

        private void OnTemplateBrowse(object sender, EventArgs args)
        {
            var cred = new CredentialsConnection
            {
                SecretServerWebUrl = txtURL.Text,
                SecretServerOrganization = txtOrganization.Text,
                SecretServerDomain = txtDomain.Text.ExpandVariables(),
                UseMyAccountSettings = chkUseAccountSettings.Active,
                SecretServerUsername = txtUsername.Text.ExpandVariables(),
                SecretServerUseRadiusPassword = chkUseRadius.Active
            };

            // Null means the dialog was dismissed without a choice, so the current secret is kept.
            var dlg = UIService.ShowSelectSecretServerEntry(cred, null);
            if (dlg == null)
            {
                return;
            }

            mSecretId = dlg.SecretId.ToString();
            // Refreshes template and name for the new ID; on failure the check itself has already
            // shown its message.
            CheckSecretServerSecretId();
        }

        private void OnHelp(object sender, EventArgs args)
        {
            // Opens the help page through TrackingManager, tagged with the help campaign.
            TrackingManager.OpenUrl("https://help.vendor.example/credentials_secretserver.htm", TrackingManager.CampaignHelp);
        }

        private void OnTestSettings(object sender, EventArgs args)
        {
            // A failed check has already shown its own message, so a failed test shows two
            // messages in a row.
            if (!CheckSecretServerSecretId())
            {
                UIService.ShowErrorMessage(MsgResources.UnableToConnectOrTheSecretDoesNotExist, false);
                return;
            }

            UIService.ShowMessage(MsgResources.TestSuccessful);
        }

        private void OnModeChange(object sender, EventArgs args)
        {
            if (!cbMode.GetActiveIter(out var iter))
            {
                return;
            }

            // The extra credential grid is shown only in PrivateKey mode.
            gridMode.Visible = (SecretServerCredentialMode)storeMode.GetValue(iter, 1) == SecretServerCredentialMode.PrivateKey;
        }

        private void OnLookUpChange(object sender, EventArgs args)
        {
            if (!cbLookUp.GetActiveIter(out var iter))
            {
                return;
            }

            var method = (SecretServerCredentialMethod) storeLookUp.GetValue(iter, 1);

            // Prompting needs no stored secret, so the whole stack is hidden.
            if (method == SecretServerCredentialMethod.PromptCredentials)
            {
                stack.Visible = false;
                return;
            }

            stack.Visible = true;
            // SecretID shows the "template" page and Name shows the "name" page.
            stack.SetVisibleChildFull(method == SecretServerCredentialMethod.SecretID ? "template" : "name", StackTransitionType.None);
        }

        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            txtUsername.Sensitive = !chkUseAccountSettings.Active;
        }

        private void OnTemplateChange(object sender, EventArgs args)
        {
            // Testing is enabled only when both template and name are filled, as they are after a
            // successful secret ID check or a load that had them.
            butTestSettings.Sensitive = !string.IsNullOrEmpty(txtTemplate.Text) && !string.IsNullOrEmpty(txtName.Text);

        }

        private void OnInfoChanged(object sender, EventArgs args)
        {
            // The template group is enabled only with a URL and either a username or account
            // settings, the same inputs every server lookup here builds its credentials from.
            var sensitive = !string.IsNullOrEmpty(txtURL.Text)
                && (!string.IsNullOrEmpty(txtUsername.Text) || chkUseAccountSettings.Active);

            sgTemplate.Widgets.ForEach(widget => widget.Sensitive = sensitive);
        }
    }
}
