/*
 * Shows the before-connect and after-disconnect port-knock pages as two notebook tabs, and both
 * pages edit the Events of the same Connection.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.EventsSettings
{
    public class ConnectionEventsSettingsView : BaseConnectionSettingsView
    {
        private readonly Connection connection;
        [Builder.Object]
        private readonly Notebook notebook;

        public ConnectionEventsSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionEventsSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            this.notebook.AppendPage(new ConnectionEventsSettingsBeforeOpenView(this.connection), new Label(UIResources.gbBeforeConnect));
            this.notebook.AppendPage(new ConnectionEventsSettingsAfterCloseView(this.connection), new Label(UIResources.gbAfterDisconnect));
        }

        public override bool Save()
        {
            // Pages are saved in tab order and widgets that are not ISettingPage are skipped; the
            // first page that returns false stops the loop, so the pages after it are not saved.
            foreach (Widget widget in (Container)this.notebook)
            {
                ISettingPage settingPage = widget as ISettingPage;
                if (settingPage != null && !settingPage.Save())
                    return false;
            }
            return true;
        }
    }
}
