/*
 * Result of choosing a Bitwarden entry: cancel flag and selected account.
 */
namespace Core
{
    using PasswordManagerAccess.Bitwarden;

    public interface ISelectBitwardenPasswordEntryResult
    {
        bool Canceled { get; }

        Account SelectedAccount { get; }
    }
}
