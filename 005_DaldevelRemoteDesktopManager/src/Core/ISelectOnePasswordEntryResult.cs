/*
 * Result of a OnePassword entry selection: cancel flag, Name and UuId.
 */
namespace Core
{
    public interface ISelectOnePasswordEntryResult
    {
        bool Canceled { get; }
        string Name { get; }
        string UuId { get; }
    }
}
