using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Signs in to PassPortal with the entry's settings and reads the password it names, or the one
	/// the user picks. A user name of the form "domain\user" is handed on split, as custom
	/// credentials.
	/// </summary>
	public class PassPortalReader : IDisposable
	{
		private readonly CredentialsConnection credential;
		private readonly string password;
		private readonly string username;
		private string passphrase;
		private PassPortalRequestUserResult requestUserResult;
		private PassPortalPassword selectedPassword;

		public PassPortalReader(CredentialsConnection credential, string username, string password)
		{
			this.credential = credential;
			this.username = username;
			this.password = password;
			passphrase = credential.PassPortalOrganizationPassphrase;
		}

		public string CustomDomain => SplitUserName()[0];

		public string CustomPassword => GetPassword();

		public string CustomUsername => SplitUserName()[1];

		public bool PromptForOrganizationPassPhrase => credential.PassPortalPromptForOrganizationPassphrase;

		public bool PromptForPasswordList => credential.PassPortalPromptWithPasswordList;

		public bool UseCustomCredentials => (GetUserName() ?? string.Empty).Contains("\\");

		private string Url => credential.PassPortalHostMode == PassPortalHostMode.Endpoint
			? $"https://{credential.PassPortalEndPoint}.passportalmsp.com"
			: credential.PassPortalEndPoint;

		/// <summary>
		/// Signs the user in once; a refusal is shown and gives false.
		/// </summary>
		public bool CacheRequestUserResult()
		{
			requestUserResult = PassPortalHelper.RequestUser(Url, username, password, passphrase);
			if (requestUserResult == null || !requestUserResult.Response)
			{
				Kernel.Kernel.UIService.ShowErrorMessage(requestUserResult?.Message, false);
				return false;
			}

			return true;
		}

		public void Dispose()
		{
			requestUserResult = null;
			selectedPassword = null;
		}

		/// <summary>
		/// The password picked with SetPassword, else the one the entry names.
		/// </summary>
		public PassPortalPassword GetPassPortalPassword()
		{
			return selectedPassword ?? new PassPortalPassword(credential.PassPortalPasswordID, credential.PassPortalPasswordUserName, credential.PassPortalPasswordDescription,
				credential.PassPortalPasswordClientID, credential.PassPortalPasswordClientName, credential.PassPortalPasswordCredentialName, null);
		}

		/// <summary>
		/// Null when the service refuses (the refusal is shown).
		/// </summary>
		public string GetPassword()
		{
			var token = PassPortalHelper.GetAuthenticationToken(Url, requestUserResult?.Key, requestUserResult?.Secret);
			if (!token.Response)
			{
				Kernel.Kernel.UIService.ShowErrorMessage(token.Message, false);
				return null;
			}

			var result = PassPortalHelper.GetPassword(Url, token.Token, GetPassPortalPassword().Id);
			if (!result.Response)
			{
				Kernel.Kernel.UIService.ShowErrorMessage(result.Message, false);
				return null;
			}

			return result.Password;
		}

		public string GetUserName()
		{
			return GetPassPortalPassword().Username;
		}

		/// <summary>
		/// Asks for the organization passphrase; an empty or cancelled answer gives false.
		/// </summary>
		public bool SetOrganizationPassphrase()
		{
			passphrase = Kernel.Kernel.UIService.ShowPassPortalOrganizationPassphrase();
			return !string.IsNullOrEmpty(passphrase);
		}

		/// <summary>
		/// Lets the user pick the password; cancelling gives false. hasOwner tells whether an
		/// owning entry exists (the pick is not stored either way).
		/// </summary>
		public bool SetPassword(bool hasOwner)
		{
			var result = Kernel.Kernel.UIService.ShowSelectPassPortalEntry(Url, username, password, passphrase, requestUserResult);
			if (result == null || result.Canceled)
			{
				return false;
			}

			selectedPassword = new PassPortalPassword(result.ID, result.Username, result.Description, result.ClientID, result.ClientName, result.CredentialName, null);
			return true;
		}

		private string[] SplitUserName()
		{
			var name = GetUserName() ?? string.Empty;
			var index = name.IndexOf('\\');
			return index < 0 ? new[] { string.Empty, name } : new[] { name.Substring(0, index), name.Substring(index + 1) };
		}
	}
}
