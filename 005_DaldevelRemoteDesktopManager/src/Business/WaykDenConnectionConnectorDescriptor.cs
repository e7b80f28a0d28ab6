/*
 * Picks the connector for WaykDen entries, in embedded or external form, through the connector
 * factory.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WaykDenConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The same rule as the other descriptors, written as one expression: true only when
            // the mode is not External and either OpenEmbedded is set or the mode is Embedded.
            bool internalExecution = (openConnectionMode != OpenConnectionMode.External && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded));

            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, internalExecution);
        }
    }
}
