/*
 * Sets up and checks YubiKey two-factor authentication. The stored token comes from LockService in
 * application mode and from TwoFactorInfo in data source mode. Validation asks the user for a
 * YubiKey value in a dialog. It then checks that value against the serial taken from the stored
 * token.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class YubikeyTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		public override bool SupportDataSourceMode => true;

        public YubikeyTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_Yubikey;
			this.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;

			return UIService.ConfigureYubikey(info, CanConfigureLater);
		}

		public override void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
		{
			if (dataSource == null)
				return;

			// Only the type is set; no account name is written in data source mode.
			info.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
		}

		public override void InitializeServerMode(string userInfoID, TwoFactorInfo info, ISecurityManager manager)
		{
			// An empty id leaves the info and CanConfigureLater unchanged.
			if (String.IsNullOrEmpty(userInfoID))
				return;

			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
		}

		public override bool ValidateApplicationMode()
		{
			return Validate(LockService.Yubikey);
		}

		public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
		{
			return Validate(info.Key);
		}

		private static bool Validate(string token)
		{
			// With no stored token there is nothing to check, so validation passes without a
			// prompt.
			if (string.IsNullOrEmpty(token))
				return true;

			UIService.MessageShown = true;
            var sharePasswordResult = UIService.ShowYubikeyLogin();
			// Cancelling the dialog counts as a failed validation.
			if (sharePasswordResult.Canceled)
				return false;

			// The serial is taken from the stored token, and the value typed in the dialog is
			// checked against it.
			var validated = YubikeyManager.Validate(YubikeyManager.ExtractSerial(token), sharePasswordResult.Key);

            // A failed check shows an error message before false is returned.
            if (!validated)
				UIService.ShowErrorMessage(MsgResources.UnableToValidateYourYubikey, false);

			return validated;
		}
	}
}
