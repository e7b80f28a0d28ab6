/*
 * Holds one shared vault opened through the PasswordManagerAccess Zoho Vault library and lets
 * callers look up its accounts. InitializeVault must succeed before the lookups return anything,
 * and two-factor prompts are answered through the application's UI.
 */
using System;
using PasswordManagerAccess.ZohoVault;
using PasswordManagerAccess.ZohoVault.Ui;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ZohoVaultManager
    {
        /// <summary>
        /// Answers the library's Google Authenticator prompt with the text typed into the
        /// application's two-factor dialog.
        /// </summary>
        public class ZohoVaultTwoFactor : PasswordManagerAccess.ZohoVault.Ui.IUi
        {
            #region IUi Members

            public Passcode ProvideGoogleAuthPasscode()
            {
                string passcode = Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowZohoVaultTwoFactorAuthentification();

                Passcode pscode = new Passcode(passcode, false);

                return pscode;
            }

            #endregion
        }

		#region property

		private static Vault vault;

		public static bool IsInitialized { get; set; }

		#endregion
		
		#region methods

        /// <summary>
        /// Matches ids case-insensitively; returns null when the vault is not open or no account
        /// matches.
        /// </summary>
        public static Account GetAccount(string id)
		{
		    if (!IsInitialized || vault == null)
		    {
		        return null;
		    }
				
			foreach (Account account in vault.Accounts)
			{
				if (account.Id.ToLowerInvariant() == id.ToLowerInvariant())
				{
					return account;
				}
			}

		    return null;
		}

	    public static Account[] GetAccounts()
	    {
	        if (!IsInitialized || vault == null)
	        {
	            return new Account[0];
	        }

	        return vault.Accounts;
	    }

		/// <summary>
		/// When opening fails, logs the error, shows its message and returns false, leaving vault
		/// and IsInitialized as they were.
		/// </summary>
		public static bool InitializeVault(string username, string password, string passphrase)
		{		    
		    try
		    {
		        vault = Vault.Open(username, password, passphrase, new ZohoVaultTwoFactor(), new PasswordManagerAccess.Common.NullStorage());
		        IsInitialized = true;

                return true;
		    }
		    catch (Exception ex)
		    {
                LogManager.LogDebug(ex);
			    Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowErrorMessage(ex.Message, false);
		    }

		    return false;
		}
		#endregion
	}
}
