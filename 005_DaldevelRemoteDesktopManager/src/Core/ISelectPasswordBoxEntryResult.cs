/*
 * Result of a PasswordBox entry selection: cancel flag, Name and UuId.
 */
namespace Core
{
    public interface ISelectPasswordBoxEntryResult
    {
        bool Canceled { get; }

        string Name { get; }

        string UuId { get; }
    }
}
