/*
 * Defines the DeskRoll connection type: an empty connector descriptor and a type descriptor that
 * stores user name and password in the connection's DeskRoll settings.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DeskRollConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}

	public class DeskRollConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		/// <summary>
		/// Embedded-only opening with overrides, credentials and credential repository, and an
		/// Undefined connection category.
		/// </summary>
		public DeskRollConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_DeskRoll, Daldevel.RemoteDesktopManager.ConnectionType.DeskRoll, SvgNames.DeskRoll)
		{
			SupportEmbedded = true;
			SupportExternal = false;
			SupportConnectionOverrides = true;
			SupportCredentialRepository = true;
			SupportCredentials = true;
			ConnectionCategory = ConnectionCategory.Undefined;
		}

		public override bool SetHostPassword(Connection connection, string password)
		{
			// Stores the password and always reports success by returning true.
			connection.DeskRoll.Password = password;
			return true;
		}
		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.DeskRoll.UserName = userName;
		}
	}
}
