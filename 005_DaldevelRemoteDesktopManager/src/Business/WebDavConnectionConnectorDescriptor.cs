/*
 * Chooses the connector for WebDav entries, embedded or external, from the requested open mode and
 * the entry's OpenEmbedded flag, through the connector factory.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebDavConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var internalExecution = false;

            // Example: mode External always gives false, and mode Embedded gives true even when
            // OpenEmbedded is false.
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
