/*
 * Gives access to 1Password data by delegating to the static OnePasswordManager. Vaults lists the
 * known vaults. The GetKeyChain overloads open a keychain from a database name, from a name plus a
 * password, or from a credentials connection, and SelectOnePasswordEntry picks an item for a
 * connection. Initialize returns a Session built from account details and either a URL string or
 * an endpoint value.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class OnePasswordService : IOnePasswordService
    {
        public string ServiceName => "OnePasswordService";
        /// <summary>
        /// Read through on each access, so it reflects the manager's current vault list.
        /// </summary>
        public VaultInfo[] Vaults => OnePasswordManager.Vaults;

        public OnePasswordManagement.Keychain GetKeyChain(string databaseName)
        {
            return OnePasswordManager.GetKeyChain(databaseName);
        }

        public OnePasswordManagement.Keychain GetKeyChain(string databaseName, string password)
        {
            return OnePasswordManager.GetKeyChain(databaseName, password);
        }

        public OnePasswordManagement.Keychain GetKeyChain(CredentialsConnection credentialsConnection)
        {
            return OnePasswordManager.GetKeyChain(credentialsConnection);
        }

        public OnePasswordManagement.KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection)
        {
            return OnePasswordManager.SelectOnePasswordEntry(credentialConnection);
        }

        public Session Initialize(string username, string password, string accountKey, string uuid, string url)
        {
            return OnePasswordManager.Initialize(username, password, accountKey, uuid, url);
        }

        public Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint endpoint)
        {
            return OnePasswordManager.Initialize(username, password, accountKey, uuid, endpoint);
        }
    }
}
