/*
 * Result of a OnePassword web selection: account, VaultID and cancel flag.
 */
namespace Core
{
    using PasswordManagerAccess.OnePassword;

    public interface ISelectOnePasswordWebEntryResult
    {
        Account Account { get; }
        string VaultID { get; }
        bool Canceled { get; }
    }
}
