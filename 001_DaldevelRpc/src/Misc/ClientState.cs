/*
 * Lifecycle stages of a client connection, from connecting to disconnected.
 */
namespace Daldevel.Rpc.Misc
{
    public enum ClientState : byte
    {
        Connecting,
        Handshake,
        Connected,
        Disconnecting,
        Disconnected
    }
}
