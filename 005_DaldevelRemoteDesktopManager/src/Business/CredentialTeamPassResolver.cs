/*
 * Resolves a login from a TeamPass server. It either lets the user pick an item in a selection
 * dialog or fetches the stored item ID directly through Kernel.TeamPassService. InjectDynamicValue
 * presets that ID and turns the picker off. Only UserName and Password are set.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class CredentialTeamPassResolver : CredentialResolver
	{
		public CredentialTeamPassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
		{
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			CredentialsConnection credentialsConnection = credConnection.Credentials;
			if (credentialsConnection.TeamPassAlwaysPromptWithList)
			{
				if (this.CredentialResolveMode != CredentialResolveMode.Auto)
				{
					return false;
				}

				// With the personal-credential option, the API key comes from the user's own
				// settings instead of the entry.
				string token = credentialsConnection.TeamPassUsePersonalCredential ?
					Kernel.DataSourceService.UserSettings.TeamPassApiKey :
					credentialsConnection.TeamPassApiKey;

				Core.ITeamPassCredentialSelectionResult result = Kernel.UIService.ShowTeamPassCredentialsSelection(credentialsConnection.TeamPassHost, token, credentialsConnection.TeamPassUsername, credentialsConnection.TeamPassUsePersonalCredential);

				// Cancelling the picker reports failure so the connection does not go ahead.
				if (result.Cancel)
				{
					return false;
				}

				this.UserName = result.Login;
				this.Password = result.Password;
			}
			else
			{
				// The direct fetch always uses the entry's API key. Row 0 of the result supplies
				// the login in column 0 and the password in column 1.
				string[,] item = Kernel.TeamPassService.GetItem(credentialsConnection.TeamPassHost, credentialsConnection.TeamPassApiKey, credentialsConnection.TeamPassAccountID);
				this.UserName = item[0, 0];
				this.Password = item[0, 1];
			}

			return true;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			string dynamicVal = CredentialResolver.GetCredentialDynamicValue(owner, destination);

			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicVal))
			{
				return;
			}
			// The whole dynamic value becomes the account ID, and the picker is turned off so
			// Execute fetches that item directly.
			credentialConnection.TeamPassAccountID = dynamicVal;
			credentialConnection.TeamPassAlwaysPromptWithList = false;
		}
	}
}
