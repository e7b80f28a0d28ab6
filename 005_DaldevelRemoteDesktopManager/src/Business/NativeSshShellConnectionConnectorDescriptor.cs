/*
 * Connector descriptor for SSH shell connections that picks the embedded or external connector
 * from the open mode and the connection's OpenEmbedded setting.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshShellConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // External mode always gives false, even with OpenEmbedded set. EmbeddedSpecial always
            // gives true, and any other mode follows connection.OpenEmbedded.
            var embedded = openConnectionMode != OpenConnectionMode.External && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.EmbeddedSpecial);
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, embedded);
        }
    }
}
