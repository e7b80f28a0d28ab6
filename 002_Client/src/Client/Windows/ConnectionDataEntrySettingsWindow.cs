/*
 * Settings window for data-entry connections whose general section is the data-entry settings
 * view, built from the connection and its group.
 */
using Client.Views.Connections.DataEntrySettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
	public sealed class ConnectionDataEntrySettingsWindow : BaseConnectionSettingsWindow
	{
		/// <summary>
		/// Unlike the credential, document, group and root windows, this one takes the edit mode
		/// from the caller rather than fixing it to full edit.
		/// </summary>
		public ConnectionDataEntrySettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, ConnectionEditMode connectionEditMode, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, connectionEditMode, isNew, showGeneral, canChangeType)
		{
		}

		protected override Widget GetGeneralSettings()
		{
			return new DataEntryGeneralSettingsView(this.Connection, this.Connection.Group);
		}
	}
}
