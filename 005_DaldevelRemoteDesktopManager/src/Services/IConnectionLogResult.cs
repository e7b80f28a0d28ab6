/*
 * Read-only result with a cancel flag and two strings.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionLogResult
    {
        bool Canceled { get; }
        string Message { get; }
        string TicketNumber { get; }
    }
}
