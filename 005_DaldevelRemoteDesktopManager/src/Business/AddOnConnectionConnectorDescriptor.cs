/*
 * Chooses the connector for an add-on connection type and lets the add-on react after a session
 * closes. CreateConnector picks an external or an embedded connector from the open mode, the
 * connection's own OpenEmbedded flag and what the descriptor supports. AfterClose runs the base
 * close handling first, then passes the closed connection's add-on properties to SessionAddOn2
 * when it is set.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AddOnConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        /// <summary>
        /// Null when the base Descriptor is not an add-on type descriptor, because of the as cast.
        /// </summary>
        public AddOnConnectionTypeDescriptor AddOnDescriptor => Descriptor as AddOnConnectionTypeDescriptor;

        public override void AfterClose(ConnectionResult connectionResult)
        {
            base.AfterClose(connectionResult);

            // With no result or no connection there are no properties to hand to the add-on.
            if (connectionResult?.Connection == null)
            {
                return;
            }

            AddOnDescriptor.SessionAddOn2?.AfterClose(connectionResult.Connection.AddOn.Properties);
        }

        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // External wins when it is asked for and supported. If External is asked for but
            // unsupported, the embedded check below still runs, so a connection with OpenEmbedded
            // set can still open embedded.
            if (openConnectionMode == OpenConnectionMode.External && Descriptor.SupportExternal)
            {
                return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(AddOnDescriptor);
            }

            if (openConnectionMode == OpenConnectionMode.Embedded || connection.OpenEmbedded)
            {
                if (Descriptor.SupportEmbedded)
                {
                    return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(AddOnDescriptor, true);
                }
            }

            // Default connector with no embedded flag, used when embedding is unsupported or not
            // requested.
            return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(AddOnDescriptor);
        }
    }
}
