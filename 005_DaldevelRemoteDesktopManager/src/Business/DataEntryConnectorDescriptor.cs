using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A data entry opens its URL: in a tab when asked for embedded, in the browser otherwise.
	/// </summary>
	public class DataEntryConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, openConnectionMode == OpenConnectionMode.Embedded);
		}
	}
}
