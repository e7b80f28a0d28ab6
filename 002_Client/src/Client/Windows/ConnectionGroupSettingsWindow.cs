/*
 * Settings window for group entries in full edit mode. Its general view receives the connection
 * and the IsNew flag, not a group name as the credential and document windows pass.
 */
using Client.Views.Connections.GroupSettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
	public sealed class ConnectionGroupSettingsWindow : BaseConnectionSettingsWindow
	{
		public ConnectionGroupSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
			bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor,
			ConnectionEditMode.FullEdit, isNew, showGeneral, canChangeType)
		{
		}

		protected override Widget GetGeneralSettings()
		{
			return new GroupGeneralSettingsView(Connection, IsNew);
		}
	}
}
