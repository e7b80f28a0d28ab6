/*
 * Gets a user name and password for the owner connection from
 * CredentialService.ResolvePamCredentials. The base behaviour is used for prompts and dynamic
 * values.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPAMCredentialResolver : CredentialResolver
    {
        public CredentialPAMCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            // In None mode the service is never called. Any unsuccessful outcome, including None
            // mode, throws UserCancelConnectionException instead of returning false. The service
            // receives the owner, not credConnection.
            if (this.CredentialResolveMode != CredentialResolveMode.None && CredentialService.ResolvePamCredentials(owner, out string username, out string password))
            {
                UserName = username;
                Password = password;

                return true;
            }

            throw new UserCancelConnectionException();
        }
    }
}
