/*
 * Reads a username and password from the Apple keychain through Kernel.CredentialService, using
 * the entry named by the credential connection's CredentialManagerEntry. When the read succeeds,
 * both values go into the inherited UserName and Password properties and Execute returns true.
 * When it fails, the user sees a warning, the properties keep their earlier values, and Execute
 * returns false.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class AppleKeychainCredentialResolver : CredentialResolver
    {
        public AppleKeychainCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.EnforcePrompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            CredentialsConnection connection = credConnection.Credentials;

            if (Kernel.CredentialService.Read(connection.CredentialManagerEntry, out var username, out var password))
            {
                UserName = username;
                Password = password;
            }
            else
            {
                Kernel.UIService.ShowWarningMessage(MsgResources.UnableToFindTheEntryInAppleKeychain, false);
                return false;
            }

            return true;
        }
    }
}
