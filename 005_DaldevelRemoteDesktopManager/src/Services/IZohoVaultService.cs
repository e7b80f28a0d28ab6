/*
 * Contract for initializing a Zoho vault with credentials and reading its Account records.
 */
using PasswordManagerAccess.ZohoVault;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IZohoVaultService : IService
    {
        Account GetAccount(string id);
        Account[] GetAccounts();
        bool InitializeVault(string username, string password, string passphrase);
    }
}
