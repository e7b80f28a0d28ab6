/*
 * Edits the stored DPSUsername and DPSPassword user settings in a modal dialog. The constructor
 * binds the builder widgets, wraps the password entry with a visibility button and a strength
 * indicator, and loads the stored values. OnClear empties both fields; OnOk validates them, writes
 * them back, saves and closes with an Ok response.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class DPSMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        /// <summary>
        /// Built in the constructor from the txtPassword widget and its visibility button, rather
        /// than bound by Autoconnect.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        #endregion

        #region Constructors

        public DPSMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/DPSMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private DPSMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                builder.GetObject("butPasswordVisibility") as Gtk.Button);

            // Given txtPassword, so it is created after that PasswordEntry.
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);

            // Null settings are shown as empty entries.
            txtUsername.Text = DataSourceManager.UserSettings.DPSUsername ?? string.Empty;
            txtPassword.Password = DataSourceManager.UserSettings.DPSPassword ?? string.Empty;
        }

        #endregion

        #region Events

        private void OnClear(object sender, EventArgs args)
        {
            // The assignment chains right to left: the password is cleared first, and the same
            // empty string is then given to the username.
            this.txtUsername.Text = this.txtPassword.Password = String.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Leaving both fields empty saves empty credentials; filling only one shows the
            // message for the other and returns without saving.
            if (!String.IsNullOrEmpty(this.txtUsername.Text) || !String.IsNullOrEmpty(this.txtPassword.Password))
            {
                if (String.IsNullOrEmpty(this.txtUsername.Text))
                {
                    UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                    return;
                }

                if (String.IsNullOrEmpty(this.txtPassword.Password))
                {
                    UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                    return;
                }
            }

            DataSourceManager.UserSettings.DPSUsername = this.txtUsername.Text;
            DataSourceManager.UserSettings.DPSPassword = this.txtPassword.Password;
            DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
