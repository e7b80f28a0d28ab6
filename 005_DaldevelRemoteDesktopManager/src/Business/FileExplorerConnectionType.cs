/*
 * Defines the file explorer connection type. The connector descriptor chooses between embedded and
 * external connectors. The type descriptor sets its capabilities and maps host, user name,
 * password and domain onto the connection's FileExplorer settings.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class FileExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			// Embedded only when the mode is not External and either the connection is set to open
			// embedded or the mode itself is Embedded; External with OpenEmbedded true still gives
			// an external connector.
			bool embedded = false;

			if (openConnectionMode != OpenConnectionMode.External)
			{
				if (connection.OpenEmbedded || (openConnectionMode == OpenConnectionMode.Embedded)) //for preview
				{
					embedded = true;
				}
			}

			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, embedded);
		}
	}

	public class FileExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public FileExplorerConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_FileExplorer,
			Daldevel.RemoteDesktopManager.ConnectionType.FileExplorer,
			SvgNames.FileExplorer)
		{
			// Supports credentials, credential repository and embedded opening, with host
			// repository support following HostTypeManager, and is listed under file transfer.
			SupportCredentialRepository = true;
			SupportCredentials = true;
			SupportEmbedded = true;
			SupportHostRepository = HostTypeManager.IsRepositorySupported;
			ConnectionCategory = ConnectionCategory.FileTransfer;
		}

		public override string[] Keywords
		{
			// Builds a new one-keyword array on each read.
			get { return new string[] { "Windows" }; }
		}

		public override string GetHost(Connection connection)
		{
			return connection.FileExplorer.Host;
		}
		public override void SetHost(Connection connection, string host)
		{
			connection.FileExplorer.Host = host;
		}
		public override string GetHostUserName(Connection connection)
		{
			return connection.FileExplorer.UserName;
		}
		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			return connection.FileExplorer.Password;
		}
		public override bool SetHostPassword(Connection connection, string password)
		{
			// Always returns true after storing the password.
			connection.FileExplorer.Password = password;
			return true;
		}
		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.FileExplorer.UserName = userName;
		}

		public override string GetHostDomain(Connection connection)
		{
			return connection.FileExplorer.Domain;
		}

		public override void SetHostDomain(Connection connection, string domain)
		{
			connection.FileExplorer.Domain = domain;
		}
	}
}
