/*
 * Result of choosing a LastPass entry: cancel flag, Name and UuId.
 */
namespace Core
{
    public interface ISelectLastPassResult
    {
        bool Canceled { get; }

        string Name { get; }

        string UuId { get; }
    }
}
