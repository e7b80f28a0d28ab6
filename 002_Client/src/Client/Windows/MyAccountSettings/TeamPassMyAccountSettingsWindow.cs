/*
 * A dialog for the TeamPass API key in the user settings: a null key is shown as empty, and OK
 * saves the entry text and closes the dialog.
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
    public class TeamPassMyAccountSettingsWindow : BaseModalDialog
    {
        #region Properties

        [Builder.Object] private readonly Entry txtKey;

        #endregion

        #region Constructors and Private Methods
        public TeamPassMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder()) { }

        TeamPassMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtKey.Text = DataSourceManager.UserSettings.TeamPassApiKey ?? string.Empty;
        }
        #endregion

        #region UI Handlers

        private void OnOk(object sender, EventArgs args)
        {
            // The entry text is stored unchanged, including an empty string.
            DataSourceManager.UserSettings.TeamPassApiKey = this.txtKey.Text;
            DataSourceManager.SaveUserSettings();

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }
}
