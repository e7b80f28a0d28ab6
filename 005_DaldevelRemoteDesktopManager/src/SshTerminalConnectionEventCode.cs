/*
 * Event codes an SSH terminal connection reports. They cover fatal, memory, tunnel, connection,
 * channel and server errors, server key and known-host cases, password and key file failures, and
 * the connected and disconnected states.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum SshTerminalConnectionEventCode
    {
        FatalError, 
        OutOfMemoryError, 
        TunnelError, 
        ConnectionError, 
        ServerKeyChanged,
        ServerKeyFoundOther,
        ServerNotKnown,
        ServerFileNotFound,
        ServerError,
        PasswordAuthenticationDenied,
        KeyFileNotFoundOrDenied,
        ChannelError,
        ChannelResizeError,
        Connected,
        Disconnected
    }
}
