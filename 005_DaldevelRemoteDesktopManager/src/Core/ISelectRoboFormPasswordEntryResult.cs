/*
 * Settable result of a RoboForm prompt: cancel flag, Result text and remember choice.
 */
namespace Core
{
    public interface ISelectRoboFormPasswordEntryResult
    {
        bool Canceled { get; set; }
        string Result { get; set; }
        bool Remember { get; set; }
    }
}
