/*
 * Edits the stored DashlaneUsername, DashlanePassword and DashlaneUki user settings in a modal
 * dialog; the device ID is shown in a maskable entry like the password. The constructor pairs each
 * entry with its own visibility button and loads the stored values. OnButGenerateDeviceID derives
 * a device ID from the current username and password. OnButOk saves all three fields as they are,
 * without validation, and then closes with an Ok response.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class DashlaneMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Button butOk;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;

        private readonly PasswordEntry txtPassword;
        /// <summary>
        /// Holds the value saved as DashlaneUki; it is a PasswordEntry so that it can be masked.
        /// </summary>
        private readonly PasswordEntry txtDeviceID;

        #endregion

        #region Constructors

        public DashlaneMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/DashlaneMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private DashlaneMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Each PasswordVisibilityButton and PasswordEntry pair shares one button id, so the
            // device ID and the password toggle separately.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butDeviceIDShowHide"));
            this.txtDeviceID = new PasswordEntry(builder.GetRawOwnedObject("txtDeviceID"),
                builder.GetObject("butDeviceIDShowHide") as Gtk.Button);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordShowHide"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                builder.GetObject("butPasswordShowHide") as Gtk.Button);

            this.txtUsername.Text = Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlaneUsername;
            this.txtPassword.Password = Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlanePassword;
            this.txtDeviceID.Password = Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlaneUki;
        }

        #endregion

        #region Events

        private void OnButOk(object sender, EventArgs args)
        {
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlaneUsername = txtUsername.Text;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlanePassword = txtPassword.Password;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.DashlaneUki = txtDeviceID.Password;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        private void OnButGenerateDeviceID(object sender, EventArgs args)
        {
            // Uses the values typed in the dialog, not the saved ones, and overwrites any device
            // ID already in the field.
            this.txtDeviceID.Password = DashlaneHelper.GetDeviceID(txtUsername.Text, txtPassword.Password);
        }

        #endregion
    }
}
