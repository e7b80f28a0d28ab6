/*
 * Edits the settings a connection uses to fetch its credentials from a DPS server: the server URL,
 * the login, the repository and the credential entry. The constructor loads the stored values into
 * the Gtk controls. The two browse handlers let the user pick a repository and then an entry. Save
 * validates the form and writes it back to the connection's Credentials. The repository ID and
 * credential ID are not held in controls: the browse handlers write them straight onto the
 * connection, and Save only checks that they are present, so a repository must be picked before an
 * entry can be browsed. SetupDataSource is the shared step that turns the current form into a
 * login for both browse handlers.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The attribute ties this view to DPSCredentialResolverConnectionTypeDescriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(DPSCredentialResolverConnectionTypeDescriptor))]
    public class DPSCredentialSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Fields marked Builder.Object are filled by builder.Autoconnect in the constructor from
        /// the UI objects with matching names, and they are null until that call.
        /// </summary>
        [Builder.Object] private readonly Button butPasswordVisibility;
        [Builder.Object] private readonly Button butBrowseCredentials;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkUseOffice365Auth;
        [Builder.Object] private readonly Entry txtCredentials;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPasswordStrength;

        [Builder.Object] private readonly Entry txtServer;
        [Builder.Object] private readonly Entry txtVault;
        /// <summary>
        /// Wraps the builder's txtPassword widget by hand rather than through Autoconnect, so it
        /// exists only after its line in the constructor has run.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        /// <summary>
        /// The connection being edited; Save and both browse handlers write into its Credentials
        /// object directly.
        /// </summary>
        private readonly Connection credentialsConnection;

        /// <summary>
        /// Creates a builder from the given path string and hands it to the private constructor.
        /// </summary>
        public DPSCredentialSettingsView(Connection credentialsConnection)
            : this(
                credentialsConnection, BuilderHelper.CreateBuilder(
                    "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/DPSCredentialSettingsView.cs"))
        {
        }

        private DPSCredentialSettingsView(Connection credentialsConnection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run first: it fills the Builder.Object fields read by every
            // following line and binds the On handlers to the widgets' signals.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.credentialsConnection = credentialsConnection;

            // The visibility and strength helpers are not kept in fields; only what their
            // constructors set up on the given widgets remains.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butPasswordVisibility) {
                TouchConnection = this.credentialsConnection
            };
            new PasswordStrengthEntry(this.txtPasswordStrength.OwnedHandle, txtPassword);

            // Loading comes last because it writes txtPassword, which is null until the lines
            // above create it.
            this.LoadSettings(credentialsConnection);
        }

        /// <summary>
        /// Checks the repository, then the credential entry, then the server. At the first failure
        /// it shows one error and returns false without touching the connection; only when all
        /// checks pass does it copy the form into Credentials and return true.
        /// </summary>
        public override bool Save()
        {
            // Both the shown name and the ID set by OnBrowseVault are needed, so a name typed
            // without browsing leaves the ID empty and fails here.
            if (string.IsNullOrEmpty(this.txtVault.Text) ||
                string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryID))
            {
                UIService.ShowErrorMessage(MsgResources.TheRepositoryIsRequired);
                return false;
            }

            // A credential ID is set only by OnBrowseCredentials, and it is required unless the
            // list is to be shown at every use.
            if (!this.chkAlwaysPromptWithList.Active && string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSCredentialId))
            {
                UIService.ShowErrorMessage(MsgResources.CredentialIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            // When the password is to be asked each time, the entry is cleared first so that no
            // password is stored.
            if (this.chkAlwaysAskPassword.Active)
            {
                this.txtPassword.Password = string.Empty;
            }

            this.credentialsConnection.Credentials.DPSServer = this.txtServer.Text;
            this.credentialsConnection.Credentials.DPSUsername = this.txtUsername.Text;
            this.credentialsConnection.Credentials.DPSPassword = this.txtPassword.Password;
            this.credentialsConnection.Credentials.DPSUseMyAccountSettings = this.chkUseMyAccount.Active;
            this.credentialsConnection.Credentials.DPSAlwaysAskPassword = this.chkAlwaysAskPassword.Active;
            this.credentialsConnection.Credentials.DPSUseAzureADAuthentication = this.chkUseOffice365Auth.Active;

            // Only the names are copied here; DPSRepositoryID and DPSCredentialId were already
            // written by the browse handlers.
            this.credentialsConnection.Credentials.DPSAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;
            this.credentialsConnection.Credentials.DPSRepositoryName = this.txtVault.Text;
            this.credentialsConnection.Credentials.DPSCredentialName = this.txtCredentials.Text;

            return true;
        }

        /// <summary>
        /// Copies the stored values into the controls; the IDs are not loaded because they stay on
        /// the connection.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            this.txtServer.Text = connection.Credentials.DPSServer;
            this.txtUsername.Text = connection.Credentials.DPSUsername;
            this.txtPassword.Password = connection.Credentials.DPSPassword;

            this.txtVault.Text = connection.Credentials.DPSRepositoryName;
            this.txtCredentials.Text = connection.Credentials.DPSCredentialName;
            this.chkUseMyAccount.Active = connection.Credentials.DPSUseMyAccountSettings;
            this.chkAlwaysAskPassword.Active = connection.Credentials.DPSAlwaysAskPassword;
            this.chkUseOffice365Auth.Active = connection.Credentials.DPSUseAzureADAuthentication;

            this.chkAlwaysPromptWithList.Active = connection.Credentials.DPSAlwaysPromptWithList;
        }

        /// <summary>
        /// Builds the data source used to log in while browsing, from the form as it is now rather
        /// than from the saved values. It returns null after showing a message or after the user
        /// cancels a dialog, so callers only need a null check.
        /// </summary>
        private RDMSConnectionDataSource SetupDataSource()
        {
            // Windows authentication is used only if the stored flag and the my-account box are
            // both on, and offline display is turned off.
            var dataSource = new RDMSConnectionDataSource
            {
                Server = this.txtServer.Text,
                UseAzureADAuthentication = this.chkUseOffice365Auth.Active,
                UseWindowsAuthentication = this.credentialsConnection.Credentials.DPSUseWindowsAuthentication && this.chkUseMyAccount.Active,
                CanShowOffline = false
            };

            string username;
            string password;
            // With my-account settings the login comes from the user settings. If either part is
            // empty the my-account dialog is shown, and cancelling it means no data source is
            // made. The values are read after the dialog, so anything it saved is used.
            if (this.chkUseMyAccount.Active)
            {
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.DPSUsername) || string.IsNullOrEmpty(DataSourceManager.UserSettings.DPSPassword))
                {
                    if (!UIService.ShowDPSMyAccountSettings())
                    {
                        return null;
                    }
                }

                username = DataSourceManager.UserSettings.DPSUsername;
                password = DataSourceManager.UserSettings.DPSPassword;
            }
            else
            {
                username = this.txtUsername.Text;
                // With always-ask on, the password is prompted for now instead of being read from
                // the disabled entry.
                if (this.chkAlwaysAskPassword.Active)
                {
                    password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_DPS);
                }
                else
                {
                    password = this.txtPassword.Password;
                }
            }

            // A username is required only for a plain login, so my-account and Azure AD logins
            // skip this check.
            if (string.IsNullOrEmpty(username) && !this.chkUseMyAccount.Active && !this.chkUseOffice365Auth.Active)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return null;
            }

            // The check is skipped when the password was just prompted for, so whatever the prompt
            // returned, even an empty string, becomes the data source's password.
            if (string.IsNullOrEmpty(password) && !this.chkAlwaysAskPassword.Active &&
                !this.chkUseMyAccount.Active && !chkUseOffice365Auth.Active)
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return null;
            }

            dataSource.UserName = username;
            dataSource.Password = password;

            return dataSource;
        }

        /// <summary>
        /// Opens the entry picker for the chosen repository. On OK it stores the entry's name in
        /// the form and its ID on the connection.
        /// </summary>
        private void OnBrowseCredentials(object sender, EventArgs args)
        {
            // Repeats the repository and server checks from Save, because the picker needs both a
            // server and a repository.
            if (string.IsNullOrEmpty(this.txtVault.Text) ||
                string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryID))
            {
                UIService.ShowErrorMessage(MsgResources.TheRepositoryIsRequired);
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return;
            }

            var dataSource = SetupDataSource();

            if (dataSource == null)
            {
                return;
            }

            try
            {
                // If the stored repository ID does not parse as a GUID, the handler does nothing
                // and shows no message.
                if (Guid.TryParse(this.credentialsConnection.Credentials.DPSRepositoryID, out var repositoryId))
                {
                    var form = new SelectDPSCredentialEntryWindow(dataSource, repositoryId, this.credentialsConnection.Credentials.DPSCredentialId);

                    // Only an OK response changes the name and ID, and the window is destroyed
                    // after either answer.
                    if (form.Run() == (int)ResponseType.Ok)
                    {
                        this.txtCredentials.Text = form.SelectedEntry.Name;
                        this.credentialsConnection.Credentials.DPSCredentialId = form.SelectedEntry.Id.ToString();
                    }

                    form.Destroy();
                }
            }
            catch (Exception ex)
            {
                // A cancel raised inside the login or the picker ends the handler with no message.
                // Any other failure is logged and shown with the exception text after a blank
                // line.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    return;
                }

                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(string.Concat(MsgResources.UnableToConnectToDaldevelPasswordServer,
                    "\r\n\r\n", ex.Message));
            }
        }

        /// <summary>
        /// Lets the user pick a repository, so it needs only the server, since the repository is
        /// the thing being chosen.
        /// </summary>
        private void OnBrowseVault(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return;
            }

            var dataSource = SetupDataSource();

            if (dataSource == null)
            {
                return;
            }

            try
            {
                var repository = dataSource.SelectRepository(true);

                // A null result means nothing was chosen, so the current name and ID stay as they
                // are.
                if (repository == null)
                {
                    return;
                }

                this.txtVault.Text = repository.Name;
                // The ID is written to the connection at once rather than at Save; Save and
                // OnBrowseCredentials read it from there.
                this.credentialsConnection.Credentials.DPSRepositoryID = repository.IDString;
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    return;
                }

                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(string.Concat(MsgResources.UnableToConnectToDaldevelPasswordServer, "\r\n\r\n", ex.Message));
            }
        }

        private void OnUseMyCredentials(object sender, EventArgs args)
        {
            // My-account settings replace the username and password, so those
            // controls are disabled together.
            txtUsername.Sensitive = chkUseOffice365Auth.Sensitive = !chkUseMyAccount.Active;
            butPasswordVisibility.Sensitive = this.txtPassword.Sensitive = chkAlwaysAskPassword.Sensitive = !chkUseMyAccount.Active;
            // Also resets the browse controls from the prompt-with-list box.
            butBrowseCredentials.Sensitive = this.txtCredentials.Sensitive = !chkAlwaysPromptWithList.Active;
        }

        private void OnUseOffice365Auth(object sender, EventArgs args)
        {
            // Turning Azure AD sign-in on disables the password controls and the my-account box.
            butPasswordVisibility.Sensitive =
                this.txtPassword.Sensitive =
                    chkAlwaysAskPassword.Sensitive = chkUseMyAccount.Sensitive = !chkUseOffice365Auth.Active;

            if (chkUseOffice365Auth.Active)
            {
                // A data source with only the server set is checked for AuthenticationWithAzureAD.
                // A false value gives a warning but leaves the box checked.
                var dataSource = new RDMSConnectionDataSource
                {
                    Server = this.txtServer.Text,
                };

                if (dataSource.AuthenticationWithAzureAD == false)
                {
                    UIService.ShowWarningMessage(MsgResources.UnableToConnectToTheServerOrAzureADAuthetnicationIsDisabledOnTheServerTheOptionMayNotWork);
                }
            }
        }

        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            // The password entry and its visibility button are usable only when the password is
            // stored rather than asked.
            butPasswordVisibility.Sensitive = this.txtPassword.Sensitive = !chkAlwaysAskPassword.Active;
        }

        private void OnAlwaysPromptList(object sender, EventArgs args)
        {
            // With the list shown at every use, no fixed entry is picked, so the entry field and
            // its browse button are disabled.
            butBrowseCredentials.Sensitive = txtCredentials.Sensitive = !chkAlwaysPromptWithList.Active;
        }
    }
}
