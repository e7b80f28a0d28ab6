/*
 * Connector descriptor for serial connections that always asks the factory for the embedded
 * connector, whatever the open mode or connection settings.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSerialConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }
    }
}
