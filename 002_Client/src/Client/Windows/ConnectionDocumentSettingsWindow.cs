/*
 * Settings window for document entries, fixed to full edit mode, whose only override supplies the
 * document general settings view built from the connection and its group name.
 */
using Client.Views.Connections.DocumentSettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
	public sealed class ConnectionDocumentSettingsWindow : BaseConnectionSettingsWindow
	{
		public ConnectionDocumentSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
			bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor,
			ConnectionEditMode.FullEdit, isNew, showGeneral, canChangeType)
		{
		}

		protected override Widget GetGeneralSettings()
		{
			return new GeneralDocumentSettingsView(this.Connection, this.Connection.Group);
		}
	}
}
