/*
 * Builds a settings page from the builder object named "FavoritesSystemSettingsView". The public
 * constructor gets a builder from CreateBuilder and hands it to the private one, which runs
 * builder.Autoconnect and then Translate. Save does no work and returns false.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using static Client.Helpers.BuilderHelper;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.DataSourceSettings
{
    public class FavoritesDataSourceSettingsView : Box, ISettingPage
    {
        public FavoritesDataSourceSettingsView(RDMSConnectionDataSource dataSource) : this(dataSource, CreateBuilder())
        {
        }

        private FavoritesDataSourceSettingsView(RDMSConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("FavoritesSystemSettingsView"))
        {
            builder.Autoconnect(this);
            this.Translate();
        }

        public bool Save()
        {
            return false;
        }
    }
}
