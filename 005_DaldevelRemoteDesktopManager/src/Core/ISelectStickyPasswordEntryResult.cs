/*
 * Result of a Sticky Password selection: account ID and name, credential user name and cancel
 * flag.
 */
namespace Core
{
    public interface ISelectStickyPasswordEntryResult
    {
        long AccountId { get; }

        string AccountName { get; }

        bool Canceled { get; }

        string CredentialUsername { get; }
    }
}
