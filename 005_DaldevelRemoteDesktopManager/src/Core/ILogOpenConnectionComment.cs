/*
 * Read-only result of a comment prompt: cancel flag, ticket number and message.
 */
namespace Core
{
    public interface ILogOpenConnectionComment
    {
        bool Canceled { get; }

        string TicketNumber { get; }

        string Message { get; }
    }
}
