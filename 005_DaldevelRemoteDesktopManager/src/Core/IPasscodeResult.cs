/*
 * Settable result of a passcode prompt: cancel flag, entered value and remember choice.
 */
namespace Core
{
    public interface IPasscodeResult
    {
        bool Canceled { get; set; }

        string Result { get; set; }

        bool Remember { get; set; }
    }
}
