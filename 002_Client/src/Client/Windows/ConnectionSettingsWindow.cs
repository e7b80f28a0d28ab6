/*
 * Settings window for ordinary connections that passes the caller's edit mode to both the base
 * window and the general settings view.
 */
using Client.Views.Connections.ConnectionSettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
	public sealed class ConnectionSettingsWindow : BaseConnectionSettingsWindow
	{
		public ConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
			ConnectionEditMode connectionEditMode, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor,
			connectionEditMode, isNew, showGeneral, canChangeType)
		{
		}

		protected override Widget GetGeneralSettings()
		{
			// The view gets the group name, or the connection's own name when the group is exactly
			// the empty string. A null group is passed through as null.
			return new ConnectionGeneralSettingsView(Connection, ConnectionEditMode, Connection.Group == string.Empty ? Connection.Name : Connection.Group);
		}
	}
}
