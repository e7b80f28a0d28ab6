/*
 * Builds the settings page for a WaykDen connection: the server URL in txtHost plus a validation
 * state held in a refresh token and a username. LoadSettings reads the token from TokenStore and
 * the user from the WaykDenManager credential for connection.ID. SetControlStates derives the
 * status text, the button states and the shown username from those two fields. The validate,
 * refresh, clear and host-change handlers update the fields and then call SetControlStates. Save
 * checks the URL and stores only the host; the credential stays in WaykDenManager, keyed by the
 * connection ID.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.WaykDen.Credentials;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(WaykDenConnectionTypeDescriptor))]
    public class WaykDenConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly Label lblAccountStatus;

        [Builder.Object] private readonly Button butValidateWithWaykDen;
        [Builder.Object] private readonly Button butClearValidation;

        private readonly Connection connection;
        /// <summary>
        /// Null or empty means the account is not validated; SetControlStates bases the status
        /// label and the validate/clear buttons on it.
        /// </summary>
        private string refreshToken;
        /// <summary>
        /// The authenticated user, or empty when unknown; a token held together with an empty
        /// username is what enables the refresh button.
        /// </summary>
        private string username = string.Empty;

        public WaykDenConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        { }

        /// <summary>
        /// Autoconnect binds the fields before LoadSettings and SetControlStates read them.
        /// </summary>
        WaykDenConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.LoadSettings();
            this.SetControlStates();
        }

        private bool UseHostRepository { get; set; }

        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case "CredentialConnectionID":

                    if (!(option is CredentialSourceMode type))
                    {
                        break;
                    }

                    var embedded = type == CredentialSourceMode.Empty;

                    // The username box is the only control that follows the credential source on
                    // this page.
                    txtUsername.Sensitive = embedded;
                    break;
                case "UseHostRepository":

                    if (!(option is bool))
                    {
                        break;
                    }

                    var useHostRepository = (bool)option;

                    this.UseHostRepository = useHostRepository;
                    txtHost.Sensitive = !useHostRepository;
                    break;
            }
        }

        public override bool Save()
        {
            // Unlike the VNC page, a host is required on every save, not only for new entries,
            // unless the host repository supplies it.
            if (string.IsNullOrEmpty(txtHost.Text) && !UseHostRepository)
            {
                UIManager.ShowValidationMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // Saving demands an https URL even though validation also accepts http. This check
            // is skipped when the host repository is in use.
            if (!UseHostRepository && !(Uri.TryCreate(txtHost.Text, UriKind.Absolute, out var host) && host.Scheme == Uri.UriSchemeHttps))
            {
                UIManager.ShowValidationMessage(MsgResources.TheHostRequiresAValidHttpsUrl);
                return false;
            }

            // If the host differs from the stored one and no token is held, the credential for
            // this ID is uninitialised. For example, validating against one URL and then typing
            // another clears the token through OnHostChanged, so this branch runs.
            if (connection.WaykDen.Host != txtHost.Text && string.IsNullOrEmpty(refreshToken))
            {
                WaykDenManager.GetCredential(connection.ID).Uninit();
            }

            // Only the host is written to the connection; the token and username are not saved by
            // this method.
            this.connection.WaykDen.Host = this.txtHost.Sensitive ? this.txtHost.Text : string.Empty;
            return true;
        }

        void LoadSettings()
        {
            txtHost.Text = this.connection.WaykDen.Host;
            // The token comes from the store keyed by connection ID; the username is filled only
            // when the manager's credential reports IsAuthenticated.
            this.refreshToken = new Daldevel.RemoteDesktopManager.Business.WaykDen.TokenStore(this.connection.ID).Get();

            var credential = WaykDenManager.GetCredential(this.connection.ID);

            this.username = credential.IsAuthenticated ? credential.User : string.Empty;
        }

        void SetControlStates()
        {
            // With no token the label shows the not-validated text; otherwise it shows the
            // validated message with an empty format argument.
            this.lblAccountStatus.Text = string.IsNullOrEmpty(this.refreshToken)
                ? MsgResources.TheAccountNotValidatedYet
                : string.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, string.Empty);

            // Exactly one of the validate and clear buttons is visible. Refresh is enabled only
            // when a token exists but no username is known, for example when TokenStore holds a
            // token but the credential was not authenticated at load.
            this.butValidateWithWaykDen.Visible = string.IsNullOrEmpty(this.refreshToken);
            this.butClearValidation.Visible = !this.butValidateWithWaykDen.Visible;
            this.butRefresh.Sensitive = !string.IsNullOrEmpty(this.refreshToken) && string.IsNullOrEmpty(this.username);
            this.txtUsername.Text = this.username ?? string.Empty;
        }

        void OnRefresh(object sender, EventArgs args)
        {
            var credential = WaykDenManager.GetCredential(this.connection.ID);
            UIManager.ShowWaitProgress(MsgResources.FetchingTheUserProfile);

            try
            {
                // new Uri throws on a malformed host, and that exception reaches the same catch,
                // so the user sees the connection error; finally hides the wait indicator whether
                // Init succeeds or throws.
                credential.Init(new Uri(txtHost.Text));
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e.Message);
                UIManager.ShowErrorMessage(MsgResources.UnableToConnectToWaykDenServer);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }

            // The fields change only when authentication succeeds; otherwise the old token stays
            // and SetControlStates redraws the same state.
            if (credential.IsAuthenticated)
            {
                this.refreshToken = new Daldevel.RemoteDesktopManager.Business.WaykDen.TokenStore(this.connection.ID).Get();
                this.username = credential.User;
            }

            SetControlStates();
        }

        void OnValidateAccount(object sender, EventArgs args)
        {
            // An invalid URL returns before the credential is touched, so the current validation
            // stays intact.
            if (!(Uri.TryCreate(txtHost.Text, UriKind.Absolute, out var host) &&
                  (host.Scheme == Uri.UriSchemeHttp || host.Scheme == Uri.UriSchemeHttps)))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostRequiresAValidHttpOrHttpsUrl);
                return;
            }

            var credential = WaykDenManager.GetCredential(this.connection.ID);
            // Uninit runs before Init, so validation starts from a cleared credential. Unlike
            // OnRefresh, no wait indicator is shown, and the fields change only if IsAuthenticated
            // is true afterwards.
            credential.Uninit();

            try
            {
                credential.Init(host);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e.Message);
                UIManager.ShowErrorMessage(MsgResources.UnableToConnectToWaykDenServer);
            }

            if (credential.IsAuthenticated)
            {
                this.refreshToken = new Daldevel.RemoteDesktopManager.Business.WaykDen.TokenStore(this.connection.ID).Get();
                this.username = credential.User;
            }

            SetControlStates();
        }

        void OnClearValidation(object sender, EventArgs args)
        {
            // Clears both the stored credential and the local token and username, so the validate
            // button becomes visible again.
            var credential = WaykDenManager.GetCredential(this.connection.ID);
            credential.Uninit();

            this.refreshToken = null;
            this.username = string.Empty;
            SetControlStates();
        }

        void OnHostChanged(object sender, EventArgs args)
        {
            // Any edit of the host drops the local token and username, so the page shows the
            // account as not validated; the stored credential is left for Save to uninitialise if
            // the host has changed.
            this.refreshToken = null;
            this.username = string.Empty;
            SetControlStates();
        }
    }
}
