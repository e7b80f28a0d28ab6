/*
 * Result of a Pam entry selection: cancel flag, entry ID and entry name.
 */
namespace Core
{
    public interface ISelectPamEntry
    {
        bool Canceled { get; }

        string EntryID { get; }

        string EntryName { get; }
    }
}
