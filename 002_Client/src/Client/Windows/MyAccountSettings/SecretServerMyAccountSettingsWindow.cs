/*
 * A dialog for the Secret Server user name in the user settings: a null value is shown as empty,
 * Clear only empties the entry, and nothing is saved until OK.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows.MyAccountSettings
{
    public class SecretServerMyAccountSettingsWindow : BaseModalDialog
    {
        #region Properties

        [Builder.Object] private readonly Entry txtUsername;

        #endregion

        #region Constructors and Private Methods
        public SecretServerMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder()) { }

        SecretServerMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtUsername.Text = DataSourceManager.UserSettings.SecretServerUsername ?? string.Empty;
        }
        #endregion

        #region UI Handlers

        private void OnClear(object sender, EventArgs args)
        {
            this.txtUsername.Text = string.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The text is stored as it is, so clearing and pressing OK saves an empty user name.
            DataSourceManager.UserSettings.SecretServerUsername = this.txtUsername.Text;
            DataSourceManager.SaveUserSettings();

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }
}
