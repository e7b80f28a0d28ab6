/*
 * Resolves a user name and password through Kernel.PMProService. It first gets an auth token,
 * either from the tokens stored in user settings or by resolving the token stored on the entry. It
 * writes that token back onto the credentials, optionally lets the user pick a resource and
 * account, and then asks the service for the account name and the password. A missing token, a
 * cancelled picker or an empty name or password makes Execute return false without setting
 * UserName or Password. InjectDynamicValue can preset the resource and account IDs, which turns
 * the picker off.
 */
using Daldevel.RemoteDesktopManager.Business.SecretServer;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class CredentialPMProResolver : CredentialResolver
	{
		public CredentialPMProResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
		{
		}
		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			string pmProAuthToken;

			CredentialsConnection credentialsConnection = credConnection.Credentials;

			if (credentialsConnection.HostCredentialSource == CredentialHostResolvingSource.RDMSettings)
			{
				PMProToken[] tokens = Kernel.DataSourceService.UserSettings.PMProTokenArray;
				// With exactly one stored token it is used without asking. With several, the user
				// must choose one, which needs Auto mode. With none, resolution fails.
				if (tokens.Length == 1)
				{
					pmProAuthToken = tokens[0].Token;
				}
				else if (tokens.Length > 1)
				{
					// Only Auto mode may show dialogs; any other mode fails here rather than
					// prompting.
					if (this.CredentialResolveMode != CredentialResolveMode.Auto)
					{
						return false;
					}

					Business.PMProToken result = Kernel.UIService.ShowSelectPMProAccount();
					if (result == null)
					{
						return false;
					}
					pmProAuthToken = result.Token;
				}
				else
				{
					return false;
				}
			}
			else
			{
				pmProAuthToken = Kernel.PMProService.ResolveLocalToken(credentialsConnection.PMProAuthToken);
			}

			if (pmProAuthToken == null)
			{
				return false;
			}

			// GetAccountName and GetPassword below receive credentialsConnection, so the token is
			// written onto it before those calls.
			credentialsConnection.PMProAuthToken = pmProAuthToken;

			if (credentialsConnection.PromptForCredential == true)
			{
				if (this.CredentialResolveMode != CredentialResolveMode.Auto)
				{
					return false;
				}

                // The selected resource and account are written onto the credentials, where the
                // two service calls below read them.
                Services.ISelectPMProEntry result = Kernel.UIService.ShowSelectPMProEntry(credentialsConnection);

				if (result.Canceled)
				{
					return false;
				}

				credentialsConnection.PMProResourceName = result.ResourceName;
				credentialsConnection.PMProResourceID = result.ResourceID;
				credentialsConnection.PMProAccountName = result.AccountName;
				credentialsConnection.PMProAccountID = result.AccountID;
			}

			string accountName = Kernel.PMProService.GetAccountName(credentialsConnection);

			if (string.IsNullOrEmpty(accountName))
			{
				return false;
			}

			string password = Kernel.PMProService.GetPassword(credentialsConnection);

			if (string.IsNullOrEmpty(password))
			{
				return false;
			}

			this.UserName = accountName;
			// This source never yields a domain, so Domain is always cleared.
			this.Domain = string.Empty;
			this.Password = password;

			return true;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			// A non-empty dynamic value means InjectDynamicValue supplies the IDs and turns
			// prompting off, so no prompt is reported. Otherwise the flag comes from the
			// credentials given to the constructor, not from the connection argument.
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return this.credentialsConnection.PromptForCredential;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			string dynamicVal = CredentialResolver.GetCredentialDynamicValue(owner, destination);

			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicVal))
			{
				return;
			}
			// The value must be "resourceID.accountID" with exactly one dot. For example, "12.34"
			// gives resource 12 and account 34, while "12" or "1.2.3" is ignored and leaves the
			// credentials unchanged.
			if (dynamicVal.Split('.').Length != 2)
			{
				return;
			}
			credentialConnection.PMProResourceID = dynamicVal.Split('.')[0];
			credentialConnection.PMProAccountID = dynamicVal.Split('.')[1];
			credentialConnection.PromptForCredential = false;
		}
	}
}
