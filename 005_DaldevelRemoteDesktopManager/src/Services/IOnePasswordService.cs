/*
 * Service contract over the OnePassword library types: it lists VaultInfo values, opens a Keychain
 * by database name (with or without a password) or from a CredentialsConnection, starts a Session,
 * and selects a KeychainItem.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using OnePasswordManagement;
    using PasswordManagerAccess.OnePassword;

    public interface IOnePasswordService : IService
    {
        VaultInfo[] Vaults { get; }

        Keychain GetKeyChain(string databaseName);

        Keychain GetKeyChain(string databaseName, string password);

        Keychain GetKeyChain(CredentialsConnection credentialsConnection);

        /// <summary>
        /// The two Initialize overloads differ only in the last argument, which is either a url
        /// string or an OnePasswordWebEndpoint value.
        /// </summary>
        Session Initialize(string username, string password, string accountKey, string uuid, string url);

        Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint);

        KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection);
    }
}
