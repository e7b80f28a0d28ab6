/*
 * Edits the stored OnePasswordUsername, OnePasswordPassword and OnePasswordSecretKey user settings
 * in a modal dialog. The Username, Password and SecretKey properties read and write the three
 * entries directly, and the constructor loads the stored values through them. Two handlers fill
 * the password or the secret key from the password generator, and OnClear empties all three
 * fields. OnOk requires every field before saving and closing with an Ok response.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class OnePasswordMyAccountSettingWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        /// <summary>
        /// A plain entry bound by the builder, with no visibility or strength wrapper.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Entry txtPassword;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtSecretKey;

        #endregion

        #region Constructors

        public OnePasswordMyAccountSettingWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/OnePasswordMyAccountSettingWindow.cs"
                )
            )
        {
        }

        private OnePasswordMyAccountSettingWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Username = DataSourceManager.UserSettings.OnePasswordUsername ?? String.Empty;
            this.Password = DataSourceManager.UserSettings.OnePasswordPassword ?? String.Empty;
            this.SecretKey = DataSourceManager.UserSettings.OnePasswordSecretKey ?? String.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads straight from the widget, so the value is whatever the entry shows when the
        /// property is read.
        /// </summary>
        string Username
        {
            get { return txtUsername.Text; }
            set { txtUsername.Text = value; }
        }

        string Password
        {
            get { return txtPassword.Text; }
            set { txtPassword.Text = value; }
        }

        string SecretKey
        {
            get { return txtSecretKey.Text; }
            set { txtSecretKey.Text = value; }
        }

        #endregion

        #region Private Methods

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string pwd = UIManager.ShowPasswordGenerator(true, null);

            // An empty or null result from the generator keeps the current password.
            if (!String.IsNullOrEmpty(pwd))
                txtPassword.Text = pwd;
        }

        private void OnSecretKeyGenerator(object sender, EventArgs args)
        {
            string pwd = UIManager.ShowPasswordGenerator(true, null);

            // Uses the same generator as the password; an empty or null result keeps the current
            // secret key.
            if (!String.IsNullOrEmpty(pwd))
                txtSecretKey.Text = pwd;
        }

        private void OnClear(object sender, EventArgs args)
        {
            this.txtUsername.Text = this.txtPassword.Text = this.txtSecretKey.Text = String.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Every field is required on each OK, so the three settings can never be saved empty.
            // After OnClear, OK stops at TheUserNameIsRequired and saves nothing.
            if (string.IsNullOrEmpty(this.Username))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(this.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(this.SecretKey))
            {
                UIManager.ShowErrorMessage(MsgResources.SecretKeyIsRequired);
                return;
            }

            // Written only after all three checks have passed.
            DataSourceManager.UserSettings.OnePasswordUsername = this.Username;
            DataSourceManager.UserSettings.OnePasswordPassword = this.Password;
            DataSourceManager.UserSettings.OnePasswordSecretKey = this.SecretKey;

            DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }
}
