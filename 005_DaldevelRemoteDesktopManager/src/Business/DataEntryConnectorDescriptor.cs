using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A data entry with a URL opens it in a tab or in the browser: as the mode asks, else (a
	/// double click) as the entry's display mode says. One with no URL opens nothing.
	/// </summary>
	public class DataEntryConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			if (string.IsNullOrEmpty(connection.DataEntry.Url))
			{
				return null;
			}

			var embedded = openConnectionMode == OpenConnectionMode.Embedded || (openConnectionMode != OpenConnectionMode.External && DataEntryConnectionTypeManager.GetDataEntryDisplayMode(connection.DisplayMode) == ConnectionDisplayMode.Embedded);
			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, embedded);
		}
	}
}
