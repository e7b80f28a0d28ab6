/*
 * Edits the Pleasant Password Server host (URL and port) and account (user name and password).
 * With no connection, both groups are editable and come from the user settings. With a connection,
 * each group is editable and taken from the user settings only when that connection's matching
 * flag is set; otherwise the group shows the connection's own values and is disabled. OK writes
 * back only the groups that came from the user settings, and saves if any were written.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using System;

namespace Client.Windows.MyAccountSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class PleasantPasswordServerMyAccountSettingsWindow : BaseModalDialog
    {
        #region Properties

        [Builder.Object] private readonly Entry txtServiceUrl;
        [Builder.Object] private readonly SpinButton spinPort;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Button butClear;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly SizeGroup sgHost;
        [Builder.Object] private readonly SizeGroup sgAccount;
        private readonly PasswordEntry txtPassword;
        private readonly CredentialsConnection connection;
        #endregion

        #region Constructors and Private Methods
        public PleasantPasswordServerMyAccountSettingsWindow(CredentialsConnection connection) : this(connection, BuilderHelper.CreateBuilder()) { }

        PleasantPasswordServerMyAccountSettingsWindow(CredentialsConnection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            _ = new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button);

            // Clear is only available when there is no connection.
            this.butClear.Sensitive = this.connection is null;

            // A null connection counts as using the account settings, so the host widgets are
            // enabled.
            this.sgHost.Widgets.ForEach(widget => widget.Sensitive = this.connection?.UseMyAccountSettingsForHost ?? true);

            if (this.connection?.UseMyAccountSettingsForHost ?? true)
            {
                this.txtServiceUrl.Text = DataSourceService.UserSettings.PleasantPasswordServerWebUrl;
                // The stored port is converted to int for the spin button.
                this.spinPort.Value = (int)DataSourceService.UserSettings.PleasantPasswordServerPort;
            }
            else
            {
                this.txtServiceUrl.Text = this.connection.PleasantPasswordServerWebUrl;
                this.spinPort.Value = (int)this.connection.PleasantPasswordServerPort;
            }

            this.sgAccount.Widgets.ForEach(widget => widget.Sensitive = this.connection?.UseMyAccountSettings ?? true);

            if (this.connection?.UseMyAccountSettings ?? true)
            {
                this.txtUsername.Text = DataSourceService.UserSettings.PleasantPasswordServerUserName;
                this.txtPassword.Password = DataSourceService.UserSettings.PleasantPasswordServerPassword;
            }
            else
            {
                this.txtUsername.Text = this.connection.PleasantPasswordServerUserName;
                this.txtPassword.Password = this.connection.PleasantPasswordServerPassword;
            }
        }
        #endregion

        #region UI Handlers

        private void OnBrowse(object sender, EventArgs args)
        {
            // The URL is required before a reader can be built from it.
            if (string.IsNullOrEmpty(this.txtServiceUrl.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired, false);
                return;
            }

            // A temporary connection holding only the host fields, built from the current entries;
            // it is not saved.
            var pleasantPasswordServerConnection = new CredentialsConnection
            {
                PleasantPasswordServerWebUrl = this.txtServiceUrl.Text,
                PleasantPasswordServerPort = (decimal)this.spinPort.Value,
            };

            // The reader is disposed once the browser has opened; a null or empty Uri opens
            // nothing.
            using (var reader = new PleasantPasswordServerReader(pleasantPasswordServerConnection))
            {
                if (reader.Uri is null || string.IsNullOrEmpty(reader.Uri.ToString()))
                    return;
                WebBrowserService.OpenBrowser(reader.Uri.ToString());
            }
        }

        private void OnClear(object sender, EventArgs args)
        {
            this.txtServiceUrl.Text = string.Empty;
            this.spinPort.Value = 10001;
            this.txtUsername.Text = string.Empty;
            this.txtPassword.Password = string.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // A null connection writes both groups; otherwise each group is written only if its
            // flag is set.
            if (this.connection is null || this.connection.UseMyAccountSettingsForHost)
            {
                DataSourceService.UserSettings.PleasantPasswordServerWebUrl = this.txtServiceUrl.Text;
                DataSourceService.UserSettings.PleasantPasswordServerPort = (decimal)this.spinPort.Value;
            }

            if (this.connection is null || this.connection.UseMyAccountSettings)
            {
                DataSourceService.UserSettings.PleasantPasswordServerUserName = this.txtUsername.Text;
                DataSourceService.UserSettings.PleasantPasswordServerPassword = this.txtPassword.Password;
            }

            // Saves only when at least one group was written above.
            if (this.connection is null || this.connection.UseMyAccountSettings || this.connection.UseMyAccountSettingsForHost)
            {
                DataSourceService.SaveUserSettings();
            }
        }

        private void OnValueChange(object sender, EventArgs args)
        {
            // OK is enabled when the user name, password and URL are all filled. With no
            // connection, it is also enabled when the user name and password are both empty or
            // both filled, or when the URL is set. For example, with no connection, an empty URL,
            // user name "a" and an empty password: the first test fails, the user name and
            // password states differ and the URL is empty, so OK is disabled.
            this.butOk.Sensitive = (!String.IsNullOrEmpty(this.txtUsername.Text) && !String.IsNullOrEmpty(this.txtPassword.Password) && !String.IsNullOrEmpty(this.txtServiceUrl.Text)) ||
                ((this.connection == null) && (String.IsNullOrEmpty(this.txtUsername.Text) == String.IsNullOrEmpty(this.txtPassword.Password) || !String.IsNullOrEmpty(this.txtServiceUrl.Text)));
        }
        #endregion
    }
}
