/*
 * Chooses an embedded or external connector for Wayk entries by combining the requested open mode
 * with the entry's OpenEmbedded flag, then passes the result to the connector factory.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WaykConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var internalExecution = false;

            // Example: mode Embedded with OpenEmbedded false gives true, and mode External with
            // OpenEmbedded true gives false.
            if (openConnectionMode != OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    internalExecution = true;
                }
            }
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, internalExecution);
        }

    }
}
