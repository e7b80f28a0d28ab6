/*
 * Resolves an API-key credential by copying the entry's stored API ID into UserName and its API
 * key into Password; when the resolve mode is Never nothing is assigned and false is returned.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialApiKeyResolver : CredentialResolver
	{
		public CredentialApiKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AfterPasswordEncryption)
		{
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			if (CredentialResolveMode == CredentialResolveMode.Never)
				return false;

			var cc = credConnection.Credentials;

			UserName = cc.APIID;
			Password = cc.APIKey;

			return true;
		}
	}
}
