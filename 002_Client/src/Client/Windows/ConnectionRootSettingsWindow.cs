/*
 * Settings window for the root entry, opened in full edit mode, whose general section is a root
 * settings view given the connection and whether it is new.
 */
using Client.Views.Connections.RootSettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
    public sealed class ConnectionRootSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionRootSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
            bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor,
            ConnectionEditMode.FullEdit, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
	        return new RootGeneralSettingsView(Connection, IsNew);
        }
    }
}
