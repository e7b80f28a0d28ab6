/*
 * Result of a ZohoVault selection: cancel flag and the chosen account.
 */
namespace Core
{
    using PasswordManagerAccess.ZohoVault;

    public interface ISelectedZohoVaultEntry
    {
        bool Canceled { get; }
        Account Account { get; }
    }
}
