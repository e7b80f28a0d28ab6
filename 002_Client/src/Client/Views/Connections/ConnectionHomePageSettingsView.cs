/*
 * Shows a connection's server home page URL in one text entry and writes it back on Save. The
 * constructor builds the widgets from a builder and binds the fields, and only then loads the
 * stored value. A handler opens the entered address in a browser.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionHomePageSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Entry txtHomePage;

        private readonly Connection connection;

        public ConnectionHomePageSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {

        }

        private ConnectionHomePageSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // This must run before LoadSettings, because it is what fills txtHomePage.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.LoadSettings();
        }

        public override bool Save()
        {
            // The entry text is copied unchanged, including an empty string, and Save always
            // reports success.
            this.connection.MetaInformation.ServerHomePageUrl = this.txtHomePage.Text;

            return true;
        }

        private void LoadSettings()
        {
            this.txtHomePage.Text = this.connection.MetaInformation.ServerHomePageUrl;
        }

        private void OnWebSearch(object sender, EventArgs args)
        {
            // Variables are resolved against this connection only for opening the browser. The
            // saved URL stays exactly as typed.
            WebBrowserService.OpenBrowser(VariableManager.ReplaceVariables(this.txtHomePage.Text, this.connection));
        }
    }
}
