/*
 * Sets up and checks Google Authenticator two-factor authentication. In application mode the key
 * comes from LockService and the account name from the AccountName property. In data source mode
 * both come from the stored TwoFactorInfo. Validation shows a login dialog and checks the code
 * typed there against the stored key.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class GoogleAuthenticatorTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		/// <summary>
		/// Uses the override option when set; otherwise the application name without spaces, so "My
		/// App" becomes "MyApp".
		/// </summary>
		public static string AccountName
		{
			get
			{
				if (!string.IsNullOrEmpty(OptionService.GoogleAuthenticatorAccountNameOverride))
					return OptionService.GoogleAuthenticatorAccountNameOverride;

				return ApplicationService.ApplicationName.Replace(" ", String.Empty);
			}
        }

		public override bool SupportDataSourceMode => true;

        public GoogleAuthenticatorTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_GoogleAuthenticator;
			this.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;

			return UIService.ConfigureGoogleAuthenticator(info, CanConfigureLater);
		}

		public override void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
		{
			if (dataSource == null)
				return;

			info.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
			// Keeps an account name that is already set; the uppercase data source id is used only
			// when the name is null or empty.
			info.AccountName = string.IsNullOrEmpty(info.AccountName) ? dataSource.ID.ToString().ToUpperInvariant() : info.AccountName;
		}

		public override void InitializeServerMode(string userInfoID, TwoFactorInfo info, ISecurityManager manager)
		{
			if (String.IsNullOrEmpty(userInfoID))
				return;

			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
            // The server account name is the user info id in upper case.
            info.AccountName = userInfoID.ToUpperInvariant();
		}

		public override bool ValidateApplicationMode()
		{
			return Validate(LockService.GoogleAuthenticatorKey, AccountName);
		}

		public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
		{
			return Validate(info.Key, info.AccountName);
		}

		private static bool Validate(string token, string accountName)
		{
			// With no stored key there is nothing to check, so validation passes without a prompt.
			if (string.IsNullOrEmpty(token))
				return true;

			// MessageShown is set before the dialog opens.
			UIService.MessageShown = true;
            var sharePasswordResult = UIService.ShowGoogleAuthenticatorLogin(accountName);
			// Cancelling the dialog counts as a failed validation.
			if (sharePasswordResult.Canceled)
				return false;

			var validated = GoogleAuthenticatorManager.IsValid(token, sharePasswordResult.Key, 1);

            // A wrong code shows an error message before false is returned.
            if (!validated)
				UIService.ShowErrorMessage(MsgResources.UnableToValidateYourGoogleAuthenticator, false);

			return validated;
		}
	}
}
