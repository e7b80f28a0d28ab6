
/*
 * Reports availability only for connections of the Wayk type, using the Connected flag on the
 * connection's Wayk data; every other connection type gets NotApplicable.
 */
namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class ConnectionAvailableProvider : IConnectionAvailableProvider
    {
        public bool CheckForServerAvailability => true;

        public ConnectionIsAvailable GetIsOnlineResult(Connection connection)
        {
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Wayk)
                return ConnectionIsAvailable.NotApplicable;

            return connection.Wayk.Connected ? ConnectionIsAvailable.Available : ConnectionIsAvailable.NotAvailable;
        }
    }
}
