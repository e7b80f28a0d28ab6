/*
 * Forwards Zoho Vault account lookups and vault initialization to the static ZohoVaultManager,
 * returning its results unchanged.
 */
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.ZohoVault;
namespace Daldevel.RemoteDesktopManager.Services
{
    public class ZohoVaultService : IZohoVaultService
    {
        public string ServiceName => "ZohoVaultService";

        public Account GetAccount(string id)
        {
            return ZohoVaultManager.GetAccount(id);
        }

        public Account[] GetAccounts()
        {
            return ZohoVaultManager.GetAccounts();
        }

        /// <summary>
        /// The vault is set up from a username, a password and a passphrase; the manager's boolean
        /// result is returned as is.
        /// </summary>
        public bool InitializeVault(string username, string password, string passphrase)
        {
            return ZohoVaultManager.InitializeVault(username, password, passphrase);
        }
    }
}
