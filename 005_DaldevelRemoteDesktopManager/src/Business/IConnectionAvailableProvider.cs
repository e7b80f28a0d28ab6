/*
 * Reports a connection's online status and whether server availability should be checked.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    interface IConnectionAvailableProvider
    {
        ConnectionIsAvailable GetIsOnlineResult(Connection connection);
        bool CheckForServerAvailability { get; }
    }
}
