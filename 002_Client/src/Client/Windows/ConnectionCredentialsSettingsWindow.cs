/*
 * Settings window for credential entries, always opened in full edit mode, that supplies the
 * credential general settings view built from the connection and its group.
 */
using Client.Views.Connections.CredentialSettings;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
	public sealed class ConnectionCredentialsSettingsWindow : BaseConnectionSettingsWindow
	{
		public ConnectionCredentialsSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor,
			bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor,
			ConnectionEditMode.FullEdit, isNew, showGeneral, canChangeType)
		{
		}

		protected override Widget GetGeneralSettings()
		{
			return new CredentialGeneralSettingsView(this.Connection, this.Connection.Group);
		}

		protected override void Save()
		{
			// These are written before base.Save() so that the credential type and subtype taken
			// from the current descriptor are already on the connection when the base save runs.
			this.Connection.Credentials.CredentialType = CredentialResolverConnectionTypeDescriptor.ToCredentialResolverConnectionType(this.Descriptor.TypeValue);
			this.Connection.Credentials.ConnectionSubType = this.Descriptor.SubType;
			base.Save();
		}
	}
}
