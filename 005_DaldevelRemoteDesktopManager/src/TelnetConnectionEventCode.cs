/*
 * Telnet connection events: fatal error, connected and disconnected, each prefixed Tce.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum TelnetConnectionEventCode
    {
        TceFatalError,
        TceConnected,
        TceDisconnected
    }
}
