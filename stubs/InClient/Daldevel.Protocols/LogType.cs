// Stands in for the log levels of the Daldevel.Protocols library (not available).
namespace Daldevel.Protocols
{
    /// <summary>
    /// The level of a message the protocol clients log.
    /// </summary>
    public enum LogType
    {
        Message,
        Debug,
        Error
    }
}
