/*
 * Edits the stored GoogleDriveUsername and GoogleDriveRefreshToken user settings in a modal
 * dialog. The refreshToken field carries the token between LoadSettings, the validate button,
 * OnClear and OnOk, and whether it is empty decides the UI state. After each change,
 * SetControlStates updates the status label and which controls are enabled. OnOk writes the
 * username and the held token and saves the user settings.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.MyAccountSettings
{
    public class GoogleDriveMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtGoogleUsername;
        [Gtk.Builder.Object] private readonly Gtk.Label lblAccountStatusDescription;
        [Gtk.Builder.Object] private readonly Gtk.Button butValidateGoogleDrive;

        #endregion

        #region Construct

        #region Fields

        /// <summary>
        /// Token held until OK; empty or null means the account has not been validated yet.
        /// </summary>
        private string refreshToken;

        #endregion

        #region Constructors

        public GoogleDriveMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/GoogleDriveMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private GoogleDriveMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // LoadSettings needs the bound widgets, so it runs after Autoconnect.
            LoadSettings();
        }

        #endregion

        #endregion

        #region Private Methods

        private void LoadSettings()
        {
            this.txtGoogleUsername.Text = DataSourceManager.UserSettings.GoogleDriveUsername;
            this.refreshToken = DataSourceManager.UserSettings.GoogleDriveRefreshToken;
            this.SetControlStates();
        }

        private void ValidateGoogleAccount()
        {
            // Replaces the held token with the validation result; an empty result puts the dialog
            // back into the not-validated state.
            this.refreshToken = GoogleDriveManager.ValidateGoogleDriveAccount();
            this.SetControlStates();
        }

        #endregion

        #region Events

        private void OnClear(object sender, EventArgs args)
        {
            this.txtGoogleUsername.Text = string.Empty;
            // Dropping the token makes the username entry editable again through SetControlStates.
            this.refreshToken = string.Empty;
            this.SetControlStates();
        }

        private void OnOk(object sender, EventArgs args)
        {
            DataSourceManager.UserSettings.GoogleDriveUsername = this.txtGoogleUsername.Text;
            DataSourceManager.UserSettings.GoogleDriveRefreshToken = this.refreshToken;
            DataSourceManager.SaveUserSettings();
        }

        private void OnValidateGoogleDrive(object sender, EventArgs args)
        {
            this.ValidateGoogleAccount();
        }

        private void OnGoogleUsernameChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }
        #endregion

        #region Control States

        private void SetControlStates()
        {
            // Example: a stored token with username "ann" shows the validated message formatted
            // with "ann" and locks the username entry; with no token, the not-validated message
            // shows and the entry stays editable.
            if (String.IsNullOrEmpty(this.refreshToken))
            {
                this.lblAccountStatusDescription.Text = MsgResources.TheAccountNotValidatedYet;
                this.txtGoogleUsername.Sensitive = true;
            }
            else
            {
                this.lblAccountStatusDescription.Text = String.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, this.txtGoogleUsername.Text);
                this.txtGoogleUsername.Sensitive = false;
            }

            // Validation is allowed only once the username contains a non-whitespace character.
            this.butValidateGoogleDrive.Sensitive = !String.IsNullOrWhiteSpace(this.txtGoogleUsername.Text);
        }

        #endregion
    }
}
