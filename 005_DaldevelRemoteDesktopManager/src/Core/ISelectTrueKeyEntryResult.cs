/*
 * Result of a TrueKey entry selection: cancel flag and selected account.
 */
namespace Core
{
    using PasswordManagerAccess.TrueKey;

    public interface ISelectTrueKeyEntryResult
    {
        bool Canceled { get; }

        Account SelectedAccount { get; }
    }
}
