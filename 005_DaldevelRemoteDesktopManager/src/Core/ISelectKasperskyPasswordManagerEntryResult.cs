/*
 * Result of choosing a Kaspersky entry: cancel flag, selected account and selected credentials.
 */
namespace Core
{
    using PasswordManagerAccess.Kaspersky;

    public interface ISelectKasperskyPasswordManagerEntryResult
    {
        bool Canceled { get; }

        Account SelectedAccount { get; }

        Credentials SelectedCredentials { get; }
    }
}
