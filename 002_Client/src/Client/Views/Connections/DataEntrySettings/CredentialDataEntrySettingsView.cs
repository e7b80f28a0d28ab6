/*
 * Edits the web credential part of a data entry connection: website, user name, domain, password,
 * and the browser-extension and administrator flags. The constructor pairs the password entry with
 * a visibility button and a strength indicator, then LoadSettings fills the widgets. Save copies
 * the widgets back only when the connection's type infos include a WebBrowser entry, and otherwise
 * clears the credentials. Equivalent URLs and the advanced HTML element settings are edited in
 * modal windows that write to the connection as soon as they return OK, not in Save.
 */
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryCredentialConnectionTypeDescriptor))]
    public class CredentialDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Password wrapper, read and written through Password rather than Text.
        /// </summary>
        private readonly Client.Views.Controls.PasswordEntry txtPassword;
        private readonly Connection connection;

#pragma warning disable 0649, 0169
        [Builder.Object] private readonly Entry txtWebsite;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
		[Builder.Object] private readonly CheckButton chkEnableBrowserExtensionLink;
		[Builder.Object] private readonly CheckButton chkAvailableAdmin;
        [Builder.Object] private readonly Button butNavigate;
        [Builder.Object] private readonly Button butEquivalentUrl;
        [Builder.Object] private readonly Button butAdvancedSettings;
#pragma warning restore 0649, 0169

        public CredentialDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private CredentialDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            _ = new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            // The password entry is tied to the same visibility button widget that was wrapped
            // just above.
            this.txtPassword = new Client.Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };
            // The strength entry receives the password entry as its source and is not stored.
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);
            this.LoadSettings();
        }

        public override bool Save()
        {
            // Without a WebBrowser type info, the widget values are ignored: user name, domain,
            // password and two element names are cleared and the extension flag is forced on. Url,
            // PasswordForAdministrator and the domain and submit element names keep their earlier
            // values.
            if (this.connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.WebBrowser) == null)
            {
                this.connection.DataEntry.UserName = string.Empty;
                this.connection.DataEntry.Domain = string.Empty;
                this.connection.DataEntry.Password = string.Empty;
                this.connection.DataEntry.EnableWebBrowserExtension = true;
                this.connection.DataEntry.PasswordHtmlElementName = string.Empty;
                this.connection.DataEntry.UsernameHtmlElementName = string.Empty;
                return true;
            }

            // Otherwise the six widget values are copied back as shown.
            this.connection.DataEntry.Url = this.txtWebsite.Text;
            this.connection.DataEntry.UserName = this.txtUsername.Text;
            this.connection.DataEntry.Domain = this.txtDomain.Text;
            this.connection.DataEntry.Password = this.txtPassword.Password;
            this.connection.DataEntry.EnableWebBrowserExtension = this.chkEnableBrowserExtensionLink.Active;
            this.connection.DataEntry.PasswordForAdministrator = this.chkAvailableAdmin.Active;
            return true;
        }

        /// <summary>
        /// After the base view-only call, these three buttons are made sensitive so the site can
        /// still be opened and both dialogs viewed; the dialogs themselves receive IsViewMode.
        /// </summary>
        public override void SetViewOnly()
        {
            base.SetViewOnly();

            this.butNavigate.Sensitive = true;
            this.butEquivalentUrl.Sensitive = true;
            this.butAdvancedSettings.Sensitive = true;
        }

        private void LoadSettings()
        {
            this.txtWebsite.Text = this.connection.DataEntry.Url;
            this.txtUsername.Text = this.connection.DataEntry.UserName;
            this.txtDomain.Text = this.connection.DataEntry.Domain;
            this.txtPassword.Password = this.connection.DataEntry.Password;
            this.chkEnableBrowserExtensionLink.Active = this.connection.DataEntry.EnableWebBrowserExtension;
            this.chkAvailableAdmin.Active = this.connection.DataEntry.PasswordForAdministrator;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var newPassword = UIManager.ShowPasswordGenerator(true, null);
            // An empty or null result from the generator keeps the current password instead of
            // blanking it.
            this.txtPassword.Password = !string.IsNullOrEmpty(newPassword) ? newPassword : this.txtPassword.Password;
        }

        private void OnVisitWebsite(object sender, EventArgs args)
        {
            // Uses whatever is in the website box now, even if it has not been saved yet.
            WebBrowserService.OpenBrowser(this.txtWebsite.Text);
        }

        private void OnEquivalentUrls(object sender, EventArgs args)
        {
            // The dialog starts from the connection's current list and, on OK, its list replaces
            // the stored one immediately; the window is destroyed whichever response it returns.
            EquivalentUrlsWindow window = new EquivalentUrlsWindow(this.connection.DataEntry.EquivalentUrlItems, base.IsViewMode);

            if (window.Run() == (int)ResponseType.Ok)
            {
                this.connection.DataEntry.EquivalentUrlItems = window.EquivalentUrlItems;
            }

            window.Destroy();
        }

        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // The window starts from the five stored values, and on OK all five are copied back at
            // once; Destroy runs for every response.
            WebDataEntryAdvancedSettingsWindow window = new WebDataEntryAdvancedSettingsWindow(null, this.connection, base.IsViewMode)
            {
                WebBrowser = this.connection.DataEntry.BrowserApplication,
                Username = this.connection.DataEntry.UsernameHtmlElementName,
                Domain = this.connection.DataEntry.DomainHtmlElementName,
                Password = this.connection.DataEntry.PasswordHtmlElementName,
                Submit = this.connection.DataEntry.SubmitHtmlElementName,
            };

            if (window.Run() == (int)ResponseType.Ok)
            {
                this.connection.DataEntry.BrowserApplication = window.WebBrowser;
                this.connection.DataEntry.UsernameHtmlElementName = window.Username;
                this.connection.DataEntry.DomainHtmlElementName = window.Domain;
                this.connection.DataEntry.PasswordHtmlElementName = window.Password;
                this.connection.DataEntry.SubmitHtmlElementName = window.Submit;
            }

            window.Destroy();
        }
    }
}
