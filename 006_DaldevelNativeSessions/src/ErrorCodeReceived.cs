/*
 * Callback carrying an integer error code from a session.
 */
namespace Daldevel.NativeSessions
{
    public delegate void ErrorCodeReceived(int code);
}
