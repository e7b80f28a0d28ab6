/*
 * Edits the stored BitwardenUsername and BitwardenPassword user settings in a modal dialog. The
 * constructor builds the widgets from the builder definition, binds the marked fields and
 * handlers, and copies the saved values into the entries. OnPasswordGenerator and OnClear change
 * only the entries. OnOk checks the entries, writes both settings back, saves the user settings
 * and closes with an Ok response, so nothing is stored until OK passes validation.
 */
using Client.Helpers;
using Client.Views.Controls;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class BitWardenMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        /// <summary>
        /// Set by builder.Autoconnect through the Gtk.Builder.Object attribute, so it stays null
        /// until the private constructor has made that call.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Entry txtEmail;
        /// <summary>
        /// Not bound by the builder; the constructor wraps the txtPassword widget and its
        /// visibility button itself.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the dialog's builder definition and passes it to the private constructor, which
        /// does all of the setup.
        /// </summary>
        public BitWardenMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/BitWardenMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private BitWardenMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must come first, because the attribute-marked fields stay null and the handlers stay
            // unconnected until this runs.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                builder.GetObject("butPasswordVisibility") as Gtk.Button);


            // A null stored value is shown as an empty entry.
            txtEmail.Text = Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.BitwardenUsername ?? String.Empty;
            txtPassword.Password = Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.BitwardenPassword ?? String.Empty;
        }
        #endregion

        #region Events

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string pwd = Daldevel.RemoteDesktopManager.Managers.UIManager.ShowPasswordGenerator(true, null);

            // An empty or null result from the generator leaves the current password in place.
            if (!string.IsNullOrEmpty(pwd))
                txtPassword.Password = pwd;
        }

        private void OnClear(object sender, EventArgs args)
        {
            // Clears both fields only; the stored settings keep their values until OK is pressed.
            this.txtEmail.Text = this.txtPassword.Password = String.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // When both fields are empty, the checks are skipped and empty credentials are saved;
            // once either field is filled, both are required. Example: email filled and password
            // empty passes the first check, then shows ThePasswordIsRequired and returns with the
            // dialog still open and nothing saved.
            if (!String.IsNullOrEmpty(this.txtEmail.Text) || !String.IsNullOrEmpty(this.txtPassword.Password))
            {
                if (String.IsNullOrEmpty(this.txtEmail.Text))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheUserNameIsRequired);
                    return;
                }

                if (String.IsNullOrEmpty(this.txtPassword.Password))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.ThePasswordIsRequired);
                    return;
                }
            }

            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.BitwardenUsername = this.txtEmail.Text;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.BitwardenPassword = this.txtPassword.Password;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
