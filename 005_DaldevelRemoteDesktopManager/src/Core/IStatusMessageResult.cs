/*
 * Result of a status message prompt: cancel flag and entered message.
 */
namespace Core
{
    public interface IStatusMessageResult
    {
        bool Canceled { get; }

        string Message { get; }
    }
}
