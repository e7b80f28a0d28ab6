/*
 * Edits the Google Drive settings of one connection through a Gtk form loaded from a builder. The
 * constructor binds the widgets, copies the connection's stored values into them, and keeps the
 * stored refresh token in a field. Each event handler changes that token or a widget and then
 * calls SetControlStates, so visibility and sensitivity always follow the token, the policy and
 * the my-account checkbox. Save writes the form back into the connection and blanks the
 * per-connection user name and token when my-account settings are chosen.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable ConvertToAutoPropertyWhenPossible

namespace Client.Views.Connections.ConnectionSettings.FileBrowser
{
    using RemoteDesktopManager.GoogleDrive;

    /// <summary>
    /// Registers this view as the editor for the Google Drive connection type descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(GoogleDriveConnectionTypeDescriptor))]
    public class GoogleDriveConnectionSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Label lblAccountStatus;
        [Builder.Object]
        private readonly Label lblAccountStatusDescription;
        [Builder.Object]
        private readonly Entry txtGoogleUsername;
        [Builder.Object]
        private readonly CheckButton chkUseMyAccountSettings;
        [Builder.Object]
        private readonly CheckButton chkShowFilesInTreeView;
        [Builder.Object]
        private readonly Button butValidateGoogleDrive;
        [Builder.Object]
        private readonly Button butClearValidation;
        [Builder.Object]
        private readonly Entry txtLocalPath;
        [Builder.Object]
        private readonly CheckButton chkShowLocalFiles;

        /// <summary>
        /// The connection being edited: LoadSettings reads from it and Save writes into it.
        /// </summary>
        private readonly Connection connection;

        private GoogleDriveClient client;

        /// <summary>
        /// Holds the token between validation and Save. A null or empty value means the account is
        /// not validated, and SetControlStates branches on that.
        /// </summary>
        private string refreshToken;

        public GoogleDriveConnectionSettingsView(Connection connection)
            : this(connection, Client.Helpers.BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSettings/FileBrowser/GoogleDriveConnectionSettingsView.cs"))
        {
        }

        private GoogleDriveConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the Builder.Object fields and hooks up the handlers, so it must
            // run before Translate, LoadSettings and SetControlStates touch any widget.
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);
            this.connection = connection;
            this.LoadSettings();
            this.SetControlStates();
        }

        public override bool Save()
        {
            // The policy overrides the checkbox: when my-account settings are disabled by policy,
            // the stored value is false even if the box was ticked.
            this.connection.GoogleDrive.UseMyAccountSettings = this.chkUseMyAccountSettings.Active && !PolicyManager.Policy.DisableMyAccountSettings;
            if (this.connection.GoogleDrive.UseMyAccountSettings)
            {
                // Choosing my-account settings drops any per-connection credentials, including a
                // token validated in this session.
                this.connection.GoogleDrive.UserName = string.Empty;
                this.connection.GoogleDrive.RefreshToken = string.Empty;
            }
            else
            {
                this.connection.GoogleDrive.UserName = this.txtGoogleUsername.Text;
                this.connection.GoogleDrive.RefreshToken = this.refreshToken;
            }
            this.connection.GoogleDrive.ShowLocalFiles = this.chkShowLocalFiles.Active;
            this.connection.GoogleDrive.LocalPath = this.txtLocalPath.Text;
            this.connection.GoogleDrive.ShowFilesInTreeView = this.chkShowFilesInTreeView.Active;
            // FirstSave is cleared on every save, whatever else changed.
            this.connection.GoogleDrive.FirstSave = false;
            return true;
        }

        private void LoadSettings()
        {
            // Applies the same policy rule as Save, so a stored true shows as unchecked when the
            // policy disables it.
            this.chkUseMyAccountSettings.Active = this.connection.GoogleDrive.UseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings;
            // When the credential repository is used, the stored user name is not shown and the
            // entry keeps its builder default.
            if (!this.connection.GoogleDrive.UseCredentialRepository)
            {
                this.txtGoogleUsername.Text = this.connection.GoogleDrive.UserName;
            }
            this.chkShowFilesInTreeView.Active = this.connection.GoogleDrive.ShowFilesInTreeView;
            this.chkShowLocalFiles.Active = this.connection.GoogleDrive.ShowLocalFiles;
            this.txtLocalPath.Text = this.connection.GoogleDrive.LocalPath;
            this.refreshToken = this.connection.GoogleDrive.RefreshToken;
        }

        private void OnBrowse(object sender, System.EventArgs args)
        {
            // Opens a modal, folder-only chooser over the current modal window.
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);

            dialog.SetCurrentFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));

            // Cancel or a blank selection leaves the current local path unchanged.
            if (dialog.Run() == (int)ResponseType.Accept && !string.IsNullOrWhiteSpace(dialog.Filename))
            {
                this.txtLocalPath.Text = dialog.Filename;
            }

            // The dialog is destroyed on both paths, because Run only returns the response.
            dialog.Destroy();

            this.SetControlStates();
        }

        private void OnShowLocalFiles(object sender, System.EventArgs args)
        {
            this.SetControlStates();
        }

        private void OnValidateGoogleDrive(object sender, System.EventArgs args)
        {
            // The returned token replaces the current one. An empty result keeps the view in the
            // not-validated state.
            this.refreshToken = GoogleDriveManager.ValidateGoogleDriveAccount();
            this.SetControlStates();
        }

        private void OnClearValidation(object sender, System.EventArgs args)
        {
            // Clears the token only in memory. The connection keeps its stored token until Save
            // writes null over it.
            this.refreshToken = null;
            this.SetControlStates();
        }

        private void OnUseMyAccountSettings(object sender, System.EventArgs args)
        {
            this.SetControlStates();
        }

        private void SetControlStates()
        {
            // Example: with a token of "", the status reads not validated, the validate button is
            // shown and the clear button is hidden.
            if (string.IsNullOrEmpty(this.refreshToken))
            {
                lblAccountStatusDescription.Text = MsgResources.TheAccountNotValidatedYet;
                butValidateGoogleDrive.Visible = true;
            }
            else
            {
                lblAccountStatusDescription.Text = string.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, txtGoogleUsername.Text);
                butValidateGoogleDrive.Visible = false;
            }

            butClearValidation.Visible = !butValidateGoogleDrive.Visible;

            chkUseMyAccountSettings.Visible = !PolicyManager.Policy.DisableMyAccountSettings;
            // Once validated, the checkbox is locked and forced off, so a validated token and
            // my-account settings cannot both be active.
            chkUseMyAccountSettings.Sensitive = string.IsNullOrEmpty(this.refreshToken);

            if (!chkUseMyAccountSettings.Sensitive)
            {
                chkUseMyAccountSettings.Active = false;
            }

            // The user name is also locked after validation, so the status text keeps naming the
            // validated account.
            txtGoogleUsername.Sensitive = !chkUseMyAccountSettings.Active && string.IsNullOrEmpty(this.refreshToken);
            lblAccountStatus.Sensitive = !chkUseMyAccountSettings.Active;
            lblAccountStatusDescription.Sensitive = !chkUseMyAccountSettings.Active;
            butClearValidation.Sensitive = !chkUseMyAccountSettings.Active;
            butValidateGoogleDrive.Sensitive = !chkUseMyAccountSettings.Active;
        }
    }
}
