/*
 * Always asks the factory for an embedded connector, whatever the open mode or the connection's
 * OpenEmbedded flag is.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureBlobStorageConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }
    }
}
