/*
 * IntelAMT connector descriptor that always requests an embedded connector from the factory,
 * ignoring both the connection's settings and the open mode, External included.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class IntelAMTConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
		}
	}
}
