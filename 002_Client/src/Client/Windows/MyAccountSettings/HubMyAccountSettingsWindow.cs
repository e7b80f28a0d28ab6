/*
 * Edits the stored HubUsername user setting in a modal dialog. The constructor loads the setting
 * into txtUsername and OnClear empties the entry. OnOk saves whatever the entry holds, empty
 * included, and closes with an Ok response; OnCancel closes with a Cancel response and saves
 * nothing.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.MyAccountSettings
{
    public class HubMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;

        #endregion


        #region Constructors

        public HubMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/HubMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private HubMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // A null setting is shown as an empty entry.
            txtUsername.Text = DataSourceManager.UserSettings.HubUsername ?? string.Empty;
        }
        #endregion

        #region Events

        private void OnCancel(object sender, EventArgs args)
        {
            // Reports Cancel to whoever runs the dialog, then hides it without touching the
            // settings.
            this.Respond(Gtk.ResponseType.Cancel);
            this.Hide();
        }

        private void OnClear(object sender, EventArgs args)
        {
            this.txtUsername.Text = string.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            DataSourceManager.UserSettings.HubUsername = txtUsername.Text;
            DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }
}
