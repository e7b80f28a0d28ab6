/*
 * Selects the connector for VNC entries by asking the connector factory for an embedded or
 * external connector, based on the requested open mode and the entry's OpenEmbedded setting.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VNCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var internalExecution = false;

            // External overrides the entry's setting, Embedded forces embedded, and any other mode
            // defers to connection.OpenEmbedded.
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
