/*
 * Opens this connection type embedded when the open mode is Embedded or the connection's
 * OpenEmbedded flag is set, unless the mode is External. The result goes to the factory as a flag.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixWebConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var embedded = false;
            // External mode forces a non-embedded connector even when the connection has
            // OpenEmbedded set.
            if (openConnectionMode != OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    embedded = true;
                }
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, embedded);
        }
    }
}
