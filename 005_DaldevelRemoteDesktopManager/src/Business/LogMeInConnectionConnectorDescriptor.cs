/*
 * LogMeIn connector descriptor that asks the connector factory for either an embedded or an
 * external connector for its descriptor, depending on the open mode and the connection.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class LogMeInConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			bool embedded = false;

			// External always gives an external connector, even with OpenEmbedded set; any other
			// mode is embedded when the connection opens embedded or the mode is Embedded.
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
}
