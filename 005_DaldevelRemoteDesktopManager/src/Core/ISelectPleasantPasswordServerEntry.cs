/*
 * Result of a Pleasant Password Server selection: cancel flag, ID and Name.
 */
namespace Core
{
    public interface ISelectPleasantPasswordServerEntry
    {
        bool Canceled { get; }

        string ID { get; }

        string Name { get; }
    }
}
