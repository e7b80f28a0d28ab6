/*
 * Ties a connection type descriptor to connector creation for a given open mode, and to hooks run
 * after connecting and after closing. The close hook gets a ConnectionResult rather than the
 * Connection.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IConnectionConnectorDescriptor
    {
        ConnectionTypeDescriptor Descriptor { get; }
        void AfterConnect(Connection connection);
        void AfterClose(ConnectionResult connectionResult);
        BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode);
    }
}
