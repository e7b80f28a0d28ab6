/*
 * Edits the stored KeeperUsername and KeeperPassword user settings in a modal dialog. The
 * constructor binds the builder widgets, wraps the password entry with visibility and strength
 * controls, and loads the stored values. OnClear empties the fields; OnOk validates them, writes
 * them back, saves and closes with an Ok response.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class KeeperMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtEmail;
        private readonly PasswordEntry txtPassword;

        #endregion

        #region Constructors

        public KeeperMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/KeeperMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private KeeperMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                builder.GetObject("butPasswordVisibility") as Gtk.Button);

            // Built after txtPassword because it is given that PasswordEntry.
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);

            // Null settings are shown as empty entries.
            this.txtEmail.Text = DataSourceManager.UserSettings.KeeperUsername ?? String.Empty;
            this.txtPassword.Password = DataSourceManager.UserSettings.KeeperPassword ?? String.Empty;
        }

        #endregion

        #region Events

        private void OnClear(object sender, EventArgs args)
        {
            // Clears the entries only; the stored settings change only when OK succeeds.
            this.txtEmail.Text = this.txtPassword.Password = String.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // An all-empty form is accepted and clears the stored credentials. If only the email
            // is filled, ThePasswordIsRequired shows and the dialog stays open with nothing saved.
            if (!String.IsNullOrEmpty(this.txtEmail.Text) || !String.IsNullOrEmpty(this.txtPassword.Password))
            {
                if (String.IsNullOrEmpty(this.txtEmail.Text))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                    return;
                }

                if (String.IsNullOrEmpty(this.txtPassword.Password))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                    return;
                }
            }

            DataSourceManager.UserSettings.KeeperUsername = this.txtEmail.Text;
            DataSourceManager.UserSettings.KeeperPassword = this.txtPassword.Password;
            DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
