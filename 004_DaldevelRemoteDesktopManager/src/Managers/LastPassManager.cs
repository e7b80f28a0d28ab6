/*
 * Opens a LastPass vault through the PasswordManagerAccess library and controls the application
 * lock and its password. LastPassManager keeps the opened vault in a static field: Init and
 * Process set it, while SelectLastPassEntry and TryGetItem read it. Two-factor prompts reach the
 * user through the nested LastPassUI, which forwards each request to UIService. LockManager works
 * out which lock methods are available from the options and the first data source, caching two
 * answers until a logon is saved or cleared. It also saves, checks and clears the application
 * password, and moves the older per-data-source two-factor keys into the global options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.LastPass;
using PasswordManagerAccess.LastPass.Ui;
using OtpResult = PasswordManagerAccess.LastPass.Ui.OtpResult;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class LastPassManager
	{
		const string debugPrefix = "LastPassManager.";

		/// <summary>
		/// Vault from the most recent Init or Process call. It is null until a vault opens, and it
		/// becomes null again when Init's attempt fails or is cancelled.
		/// </summary>
		private static Vault vault;

		/// <summary>
		/// Per-account vault cache keyed by LastPass account name. AddCachedVault replaces an
		/// existing entry, and RemoveCachedVault drops it when opening fails.
		/// </summary>
		private static readonly Dictionary<string, Vault> vaultCache = new Dictionary<string, Vault>();

		[Obfuscation]
		private class LastPassUI : IUi, IDuoUi
		{
			private readonly LastPassTwoFactorAuthenticationTrustMode trustMode;

			public LastPassUI(LastPassTwoFactorAuthenticationTrustMode trustMode)
			{
				this.trustMode = trustMode;
			}

			public OobResult ApproveDuo()
			{
				return this.AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.Duo);
			}

			public OobResult ApproveLastPassAuth()
			{
				return this.AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.LastPass);
			}

			/// <summary>
			/// Returns null when the Duo device dialog is cancelled. Otherwise it returns the
			/// chosen device and factor.
			/// </summary>
			public PasswordManagerAccess.Common.DuoChoice ChooseDuoFactor(PasswordManagerAccess.Common.DuoDevice[] devices)
			{
				var result = UIService.ShowPasswordManagerAccessDuo2FA(devices, true, false, true);

				if (result.Canceled == true)
				{
					return null;
				}
				return new PasswordManagerAccess.Common.DuoChoice(result.DuoDevice, result.DuoFactor, this.trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
			}

			public string ProvideDuoPasscode(PasswordManagerAccess.Common.DuoDevice device)
			{
				var result = this.ProvidePasscode(PasswordManagerAccessTwoFactorMode.Duo, false);
				return result.Passcode;
			}

			public OtpResult ProvideGoogleAuthPasscode()
			{
				return this.ProvidePasscode(PasswordManagerAccessTwoFactorMode.GoogleAuthenticator, false);
			}

			public OtpResult ProvideMicrosoftAuthPasscode()
			{
				return this.ProvidePasscode(PasswordManagerAccessTwoFactorMode.MicrosoftAuthenticator, false);
			}

			public OtpResult ProvideYubikeyPasscode()
			{
				return this.ProvidePasscode(PasswordManagerAccessTwoFactorMode.Yubikey, false);
			}

			public void UpdateDuoStatus(PasswordManagerAccess.Common.DuoStatus status, string text)
			{
			}
			/// <summary>
			/// Email, LastPass and Duo get a display name here. Any other mode leaves the name
			/// empty. If the user enters a code, that code is sent; if they leave it empty, the
			/// library waits for approval on the other device.
			/// </summary>
			private OobResult AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode method)
			{
				string methodName = string.Empty;

				switch (method)
				{
					case PasswordManagerAccessTwoFactorMode.LastPass:
						methodName = BusinessResources.LastPassTwoFactorAuthenticationType_LastPassAuthenticator;
						break;
					case PasswordManagerAccessTwoFactorMode.Duo:
						methodName = BusinessResources.LastPassTwoFactorAuthenticationType_Duo;
						break;
					case PasswordManagerAccessTwoFactorMode.Email:
						methodName = UIResources.lblEmail;
						break;
				}

				var result = UIService.ShowPasswordManagerAccessOOB2FA(methodName);

				if (result.Canceled == true)
				{
					return OobResult.Cancel;
				}

				string code = result.Result;

				if (!string.IsNullOrEmpty(code))
				{
					return OobResult.ContinueWithPasscode(code, this.trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
				}

				return OobResult.WaitForApproval(this.trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
			}

			/// <summary>
			/// A cancelled dialog maps to OtpResult.Cancel. Otherwise the entered code is returned
			/// with the remember-device flag taken from trustMode.
			/// </summary>
			private OtpResult ProvidePasscode(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice = true)
			{
				var code = UIService.ShowPasswordManagementTwoFactorLogin(mode, true);

				if (code.Canceled == true)
				{
					return OtpResult.Cancel;
				}

				return new OtpResult(code.Result, this.trustMode != LastPassTwoFactorAuthenticationTrustMode.None);
			}
		}

		public static bool IsInitialized
		{
			get
			{
				return vault != null;
			}
		}

		/// <summary>
		/// Returns null rather than throwing when no vault is open, which lets callers such as
		/// SelectLastPassEntry detect the failure.
		/// </summary>
		public static IEnumerable<Account> AccountList()
		{
			if (vault == null)
			{
				return null;
			}
			return vault.Accounts;
		}

		/// <summary>
		/// Reuses the token stored for this user; only when none exists does it create and store a
		/// new one. The new token comes from two GUIDs in "N" form, 64 hex characters in total, cut
		/// to the first 45. Storing it means later logins send the same token.
		/// </summary>
		public static string GetLastPassTrustToken(string username)
		{
			var trustToken = OptionManager.OptionExtension.GetLastPassTwoFactorTrustToken(username);
			if (string.IsNullOrEmpty(trustToken))
			{
				var deviceToken = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

				deviceToken = deviceToken.ToLowerInvariant();
				deviceToken = deviceToken.Substring(0, 45);
				OptionManager.OptionExtension.AddLastPassTrustDeviceToken(username, deviceToken);

				trustToken = deviceToken;
			}
			return trustToken;
		}

		/// <summary>
		/// Always overwrites the vault field with GetVault's result. A failed or cancelled attempt
		/// therefore leaves IsInitialized false. UserCancelConnectionException passes through to
		/// the caller.
		/// </summary>
		public static void Init(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserPrompt)
		{
			LogDebug("Init", "Enter");
			vault = GetVault(credentialsConnection, credentialResolveMode);
			LogDebug("Init", "Exit");
		}

		/// <summary>
		/// Opens the vault on first use. Init can leave it empty, for example on a wrong password
		/// or a cancelled prompt, and that case is logged and answered with null before any
		/// selection dialog opens.
		/// </summary>
		public static Account SelectLastPassEntry(CredentialsConnection credentialConnection)
		{
			LogDebug("SelectLastPassEntry", "Enter");
			if (!IsInitialized)
				Init(credentialConnection);

			if (AccountList() == null)
			{
				LogSilentAndDebug("Unable to get content of vault");
				return null;
			}

			var selectResult = UIService.ShowSelectLastPassEntry(credentialConnection);
			if (selectResult.Canceled == true)
			{
				LogDebug("SelectLastPassEntry", "frmSelectLastPassEntry displayed, user cancel occurred");
				return null;
			}

			Account account;

			// The dialog returns an id that is matched against Account.Id. A miss means the entry
			// is no longer in the loaded vault.
			if (!TryGetItem(selectResult.UuId, out account))
			{
				LogSilentAndDebug("Unable to find account information in LastPass : " + credentialConnection.LastPassName);
				UIService.ShowMessage(MsgResources.UnableToLoadLastPassEntryHasItBeenDeleted);
				return null;
			}

			LogDebug("SelectLastPassEntry", "Exit normal");

			return account;
		}

		/// <summary>
		/// CheckInit runs outside the try, so an uninitialized manager throws. Only an
		/// InvalidOperationException raised while searching the accounts is turned into false.
		/// </summary>
		public static bool TryGetItem(string accountId, out Account account)
		{
			CheckInit();
			account = null;
			try
			{
				var searchedAccount = vault.Accounts.FirstOrDefault(i => i.Id == accountId);
				if (searchedAccount != null)
				{
					account = searchedAccount;
					return true;
				}
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Ignores an empty name or a null vault. If the name already has an entry, that entry is
		/// replaced.
		/// </summary>
		static void AddCachedVault(string lastPassAccountName, Vault newVault)
		{
			if (string.IsNullOrEmpty(lastPassAccountName) || newVault == null)
			{
				return;
			}
			if (vaultCache.ContainsKey(lastPassAccountName))
			{
				vaultCache.Remove(lastPassAccountName);
			}
			vaultCache.Add(lastPassAccountName, newVault);
		}

		static void CheckInit()
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException("Manager has not been initialized!");
			}
		}

		static Vault GetCachedVault(string lastPassAccountName)
		{
			if (string.IsNullOrEmpty(lastPassAccountName))
			{
				return null;
			}

			var result = default(Vault);

			if (!vaultCache.TryGetValue(lastPassAccountName, out result))
			{
				return null;
			}
			return result;
		}

		static string GetDescription()
		{
			return ApplicationManager.ApplicationName;
		}

		/// <summary>
		/// An empty account name returns null with no prompt.
		/// </summary>
		static Vault GetVault(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserPrompt)
		{
			LogDebug("GetVault", "Enter");
			LogDbgCode(credentialsConnection.LastPassAccountName, credentialsConnection.LastPassPassword);

			if (string.IsNullOrEmpty(credentialsConnection.LastPassAccountName))
			{
				LogDebug("GetVault", "LastPassAccountName is empty, exit");
				return null;
			}

			try
			{
				return Process(credentialsConnection, credentialResolveMode);
			}
			catch (Exception ex)
			{
				// A user cancellation, including the one Process raises for a cancelled
				// multi-factor step, is rethrown so the caller can abort the connection. Any other
				// error clears the cached vault, shows an error message and returns null.
				if (ErrorManager.IsException<UserCancelConnectionException>(ex))
				{
					throw;
				}

				LogDebug("GetVault", ex.Message);
				RemoveCachedVault(credentialsConnection.LastPassAccountName);
				UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid);
				return null;
			}
		}

		/// <summary>
		/// When trustMode is None the trust token stays empty. The option chooses whether the
		/// client presents itself as the desktop or the mobile platform.
		/// </summary>
		static Vault GetVaultUsingSession(string username, string password, bool isDesktopMode, LastPassTwoFactorAuthenticationTrustMode trustMode)
		{
			LogDebug("GetVault(string username, string password)", string.Empty);
			var trustDevice = trustMode != LastPassTwoFactorAuthenticationTrustMode.None;
			var trustToken = string.Empty;

			if (trustDevice)
			{
				trustToken = GetLastPassTrustToken(username);
			}

            var result = Vault.Open(username, password, new ClientInfo(isDesktopMode ? Platform.Desktop : Platform.Mobile, trustToken, GetDescription()), new LastPassUI(trustMode));
            return result;
		}

		private static void LogDbgCode(string part1, string part2)
		{
			part1 = part1 ?? string.Empty;
			part2 = part2 ?? string.Empty;

			var vaultIDPart1 = Guid.NewGuid().ToString("D");
			var randomizerPart1 = vaultIDPart1.Substring(9, 4);
			var valuePart1 = part1.Length.ToString("X");
			vaultIDPart1 = vaultIDPart1.Replace(randomizerPart1, valuePart1);

			var vaultIDPart2 = Guid.NewGuid().ToString("D");
			var randomizerPart2 = vaultIDPart2.Substring(9, 4);
			var valuePart2 = part2.Length.ToString("X");
			vaultIDPart2 = vaultIDPart2.Replace(randomizerPart2, valuePart2);

			LogDebug("VaultID", vaultIDPart1 + "+" + vaultIDPart2);
		}

		/// <summary>
		/// Log lines look like "LastPassManager.Init:Enter".
		/// </summary>
		private static void LogDebug(string methodName, string message)
		{
			LogManager.LogDebug(string.Format("{0}{1}:{2}", debugPrefix, methodName, message));
		}

		private static void LogSilentAndDebug(string message)
		{
			LogDebug("SilentException", message);
			LogManager.LogSilentError(message);
		}

		private static void LogSilentAndDebug(Exception exc)
		{
			LogDebug("SilentException", exc.Message);
			LogManager.LogSilentError(exc);
		}

		/// <summary>
		/// The stored password is used unless the connection asks for a prompt every time or has no
		/// password saved. In those cases a non-interactive resolve mode returns null, and so does
		/// cancelling the passphrase dialog.
		/// </summary>
		static Vault Process(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UserPrompt)
		{
			LogDebug("Process", "Enter");

			var vaultPwd = credentialsConnection.LastPassPassword;

			if (credentialsConnection.LastPassAlwaysPromptForPassword || string.IsNullOrEmpty(credentialsConnection.LastPassPassword))
			{
				LogDebug("Process", "AlwaysPromptForPassword, or password null");

				if (credentialResolveMode != CredentialResolveMode.UserPrompt)
				{
					return null;
				}

				var passphraseResult = UIService.ShowLastPassLogin(credentialsConnection.LastPassAccountName);
				if (passphraseResult.Canceled == true)
				{
					LogDebug("Process", "user pressed cancel in frmLastPassPassPhrase");
					return null;
				}

				LogDebug("Process", "frmLastPassPassPhrase, user pressed ok");
				vaultPwd = passphraseResult.Passphrase;
			}

			try
			{
                // Also assigns the static vault itself, so the field is set even when Process is
                // reached from another path.
                vault = GetVaultUsingSession(credentialsConnection.LastPassAccountName, vaultPwd, OptionManager.Options.LastPassIsDesktopMode, OptionManager.Options.LastPassTwoFactorTrustMode);
                return vault;
			}
			catch (Exception e)
			{
                // A cancelled multi-factor step becomes UserCancelConnectionException so that
                // GetVault rethrows it. Other failures show the connection error and return null.
                if (e is CanceledMultiFactorException)
                    throw new UserCancelConnectionException();

			    LogDebug("Process", e.Message);
				UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid);
				return null;
			}
		}

		static void RemoveCachedVault(string lastPassAccountName)
		{
			if (string.IsNullOrEmpty(lastPassAccountName))
			{
				return;
			}
			if (vaultCache.ContainsKey(lastPassAccountName))
			{
				vaultCache.Remove(lastPassAccountName);
			}
		}
	}

	/// <summary>
	/// Decides which lock methods are available, locks the UI, and saves, validates or clears the
	/// application password.
	/// </summary>
	internal static class LockManager
	{
		public const string IntegratedValue = "[INTEGRATED]";

		internal enum LogonType : int
		{
			Interactive = 2,
			Network = 3,
			Batch = 4,
			Service = 5,
			Unlock = 7,
			NetworkClearText = 8,
			NewCredentials = 9
		}

		internal enum LogonProvider : int
		{
			Default = 0,
			WinNT35,
			WinNT40,
			WinNT50
		}

		/// <summary>
		/// Both lock answers are computed lazily. SaveApplicationLogon and ClearApplicationLogon
		/// reset them to null so the next read recomputes them.
		/// </summary>
		private static bool? canLockWithApplicationPassword = null;
		private static bool? canLockWithWindowsPassword = null;
		private static string integratedFlag = null;
		private static bool protectWithFingerprint = false;

		/// <summary>
		/// Returns the stamp stored on the first data source, not a clear-text password. It is
		/// empty when there are no data sources or no stamp.
		/// </summary>
		public static string ApplicationPassword
		{
			get
			{
				string password;
				ExtractLockInfo(out password);

				if (string.IsNullOrEmpty(password))
				{
					return string.Empty;
				}

				return password;
			}
		}

		/// <summary>
		/// True as soon as any one method is configured.
		/// </summary>
		public static bool CanLockApplication
		{
			get
			{
				return (CanLockWithApplicationPassword || CanLockWithWindowsPassword || CanLockWithDuo || CanLockWithYubikey || CanLockWithGoogleAuthenticator || CanLockWithFingerprint);
			}
		}

		public static bool CanLockWithApplicationPassword
		{
			get
			{
				// With encryption on, this is true without checking the stamp. Otherwise it
				// depends on whether the first data source holds a version stamp.
				if (!canLockWithApplicationPassword.HasValue)
				{
					if (OptionManager.Options.ApplicationPasswordEncrypt)
						canLockWithApplicationPassword = true;
					else
					{
						string password;
						ExtractLockInfo(out password);
						canLockWithApplicationPassword = !string.IsNullOrEmpty(password);
					}
				}

				return canLockWithApplicationPassword.GetValueOrDefault();
			}
		}

		public static bool CanLockWithDuo
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorDuo);
			}
		}

		public static bool CanLockWithFingerprint
		{
			get
			{
				// Reads only the first data source, and returns false when there are none.
				if (OptionManager.Options.DataSources.Length == 0)
					return false;

				return OptionManager.Options.DataSources[0].ProtectWithFingerprint;
			}
		}

		public static bool CanLockWithGoogleAuthenticator
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorGoogleAuthenticator);
			}
		}

		public static bool CanLockWithWindowsPassword
		{
			get
			{
				// Windows login needs an application password first. It is then true only when the
				// stored stamp equals IntegratedFlag.
				if (!CanLockWithApplicationPassword) return false;

				if (!canLockWithWindowsPassword.HasValue)
				{
					string password;
					ExtractLockInfo(out password);
					canLockWithWindowsPassword = IsIntegratedSecurityPassword(password);
				}

				return canLockWithWindowsPassword.GetValueOrDefault();
			}
		}

		public static bool CanLockWithYubikey
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return !string.IsNullOrEmpty(OptionManager.Options.TwoFactorYubiKey);
			}
		}

		public static string DuoKey
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return OptionManager.Options.TwoFactorDuo;
			}

			set
			{
				OptionManager.Options.TwoFactorDuo = value;
			}
		}

		public static string GoogleAuthenticatorKey
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return OptionManager.Options.TwoFactorGoogleAuthenticator;
			}

			set
			{
				OptionManager.Options.TwoFactorGoogleAuthenticator = value;
			}
		}

		public static bool IsLocked { get; set; }

		/// <summary>
		/// The getter returns only the static field. The setter also copies the value onto every
		/// data source, which CanLockWithFingerprint later reads from the first one.
		/// </summary>
		public static bool ProtectWithFingerprint
		{
			get
			{
				return protectWithFingerprint;
			}

			set
			{
				protectWithFingerprint = value;

				foreach (var ds in OptionManager.Options.DataSources)
				{
					ds.ProtectWithFingerprint = value;
				}
			}
		}

		public static string VersionStamp { get; set; }

		public static string Yubikey
		{
			get
			{
				BackwardCompatibilityUpgrade();
				return OptionManager.Options.TwoFactorYubiKey;
			}

			set
			{
				OptionManager.Options.TwoFactorYubiKey = value;
			}
		}

		/// <summary>
		/// Computed once as the MD5 of IntegratedValue, then reused.
		/// </summary>
		private static string IntegratedFlag
		{
			get
			{
				if (integratedFlag == null)
				{
					integratedFlag = UnsafeEncryptionManager.CalculateMD5(IntegratedValue);
				}

				return integratedFlag;
			}
		}

		/// <summary>
		/// Runs the migration once. The flag is set before copying, so later calls return
		/// immediately. The Yubikey, Google Authenticator and Duo keys and the version stamp are
		/// copied from the first data source, and the options are saved even when there are no data
		/// sources. The two-factor getters call this method so they never read keys that have not
		/// been migrated yet.
		/// </summary>
		public static void BackwardCompatibilityUpgrade()
		{
			if (OptionManager.Options.NewTwoFactorUpgrade)
				return;

			OptionManager.Options.NewTwoFactorUpgrade = true;

			if (OptionManager.Options.DataSources.Length > 0)
			{
				VersionStamp = OptionManager.Options.DataSources[0].VersionStamp;
				OptionManager.Options.TwoFactorYubiKey = OptionManager.Options.DataSources[0].Yubikey;
				OptionManager.Options.TwoFactorGoogleAuthenticator = OptionManager.Options.DataSources[0].GoogleAuthenticator;
				OptionManager.Options.TwoFactorDuo = OptionManager.Options.DataSources[0].Duo;
			}

			OptionManager.SaveOptions();
		}

		/// <summary>
		/// Empties every data source's stamp, keeps only the first five bytes of EncryptionInfo,
		/// and turns password encryption off. BlockCopy throws if the decoded data is shorter than
		/// five bytes.
		/// </summary>
		public static void ClearApplicationLogon()
		{
			VersionStamp = string.Empty;

			foreach (BaseConnectionDataSource ds in DataSourceManager.DataSources)
			{
				ds.VersionStamp = string.Empty;
			}

			if (!string.IsNullOrEmpty(OptionManager.Options.EncryptionInfo))
			{
				var data = Convert.FromBase64String(OptionManager.Options.EncryptionInfo);

				var encryptionNew = new byte[0x05];
				System.Buffer.BlockCopy(data, 0, encryptionNew, 0, encryptionNew.Length);
				OptionManager.Options.EncryptionInfo = Convert.ToBase64String(encryptionNew);
			}
			OptionManager.Options.ApplicationPassword = null;
			OptionManager.Options.ApplicationPasswordEncrypt = false;

			canLockWithApplicationPassword = null;
			canLockWithWindowsPassword = null;

			// Refresh tokens and personal files are rekeyed from the current master key to none
			// before that key is wiped. Wiping it first would leave them encrypted under a key
			// that no longer exists.
			OptionManager.Options.RekeyLucidRefreshTokens(UnsafeAdvancedEncryptionManager.Masterkey, null);
			OptionManager.SaveOptions(false);

			if (UnsafeAdvancedEncryptionManager.Masterkey != null)
			{
				TemplateManager.RekeyMyPersonnalFiles(UnsafeAdvancedEncryptionManager.Masterkey, null);

				// The key bytes are overwritten with zeros before the reference is dropped, so the
				// old array no longer holds the key.
				for (var i = 0; i < UnsafeAdvancedEncryptionManager.Masterkey.Length; i++)
				{
					UnsafeAdvancedEncryptionManager.Masterkey[i] = 0x00;
				}

				UnsafeAdvancedEncryptionManager.Masterkey = null;
			}
		}

		/// <summary>
		/// Acts only when encryption is on and no password is in memory yet. The password is stored
		/// first, and then each Encrypted* property is reassigned from its Plain counterpart, so
		/// those setters run with the password available. The default data source is then
		/// reselected.
		/// </summary>
		public static void DecryptOptions(string password)
		{
			BackwardCompatibilityUpgrade();

			if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.ApplicationPassword == null)
			{
                OptionManager.Options.ApplicationPassword = password.ToSecureString();
				OptionManager.Options.EncryptedDataSources = OptionManager.Options.EncryptedDataSourcesPlain;
				OptionManager.Options.EncryptedTwoFactorDuo = OptionManager.Options.EncryptedTwoFactorDuoPlain;
				OptionManager.Options.EncryptedTwoFactorYubiKey = OptionManager.Options.EncryptedTwoFactorYubiKeyPlain;
				OptionManager.Options.EncryptedTwoFactorGoogleAuthenticator = OptionManager.Options.EncryptedTwoFactorGoogleAuthenticatorPlain;
				ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();
			}
		}

		/// <summary>
		/// Returns true when the data source has no two-factor lock or when unlocking it succeeds.
		/// </summary>
		public static bool EnsureDataSourceUnlockedTwoFactor(BaseConnectionDataSource dataSource)
		{
			if (!dataSource.IsTwoFactorLocked)
				return true;

			if (!dataSource.UnlockTwoFactor(false))
				return false;

			return true;
		}

		public static bool IsIntegratedSecurityPassword(string password)
		{
			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(IntegratedFlag))
			{
				return false;
			}
			return password == IntegratedFlag;
		}

		/// <summary>
		/// Does nothing when already locked. If no method is configured, a manual lock queues a
		/// message through ThreadManager with a delay value of 500, and an automatic lock fails
		/// silently.
		/// </summary>
		public static void Lock(bool minimize, bool isAutomatic = false)
		{
			if (IsLocked)
				return;

			if (!CanLockApplication)
			{
				if (!isAutomatic)
				{
					ThreadManager.Push(new Action(() =>
						{
							UIService.ShowMessage(MsgResources.TheApplicationLockMustBeConfigured);
						}), 500);
				}
			}
			else
			{
				IsLocked = true;
				UIService.LockUI();
			}
		}

		/// <summary>
		/// With encryption on, this stores the password and generates encryption info with
		/// nIterations, default 1000. It then rekeys refresh tokens and personal files from none to
		/// the new master key. Without encryption it keeps only an MD5 stamp of the password.
		/// </summary>
		public static void SaveApplicationLogon(string password, int nIterations = 1000)
		{
            if (OptionManager.Options.ApplicationPasswordEncrypt)
            {
                OptionManager.Options.ApplicationPassword = password.ToSecureString();
                UnsafeAdvancedEncryptionManager.GenerateEncryptionInfo(password, nIterations);

                OptionManager.Options.RekeyLucidRefreshTokens(null, UnsafeAdvancedEncryptionManager.Masterkey);
                TemplateManager.RekeyMyPersonnalFiles(null, UnsafeAdvancedEncryptionManager.Masterkey);
            }
            else
            {
                VersionStamp = UnsafeEncryptionManager.CalculateMD5(password);
            }

            OptionManager.SaveOptions(false);
			canLockWithApplicationPassword = null;
			canLockWithWindowsPassword = null;
		}

		/// <summary>
		/// Encrypted mode checks, in order: the stored EncryptionInfo, then the older scheme, then
		/// the in-memory password. Plain mode compares the MD5 of the entry with the stored stamp.
		/// When no stamp exists the stamp counts as empty, so a non-empty hash does not match it.
		/// </summary>
		public static bool ValidateApplicationLogon(string password)
		{
			if (OptionManager.Options.ApplicationPasswordEncrypt)
			{
				if (!string.IsNullOrEmpty(OptionManager.Options.EncryptionInfo))
				{
					return UnsafeAdvancedEncryptionManager.VerifyApplicationPassword(password);
				}
				if (OptionManager.Options.ApplicationPassword == null)//Old encryption scheme
				{
					// Older scheme: the password is accepted if it decrypts the first encrypted
					// data source. On success, encryption info is generated and saved, so the next
					// check uses the first branch.
					if (UnsafeAdvancedEncryptionManager.LocalDecryptWithPassword(OptionManager.Options.EncryptedDataSourcesPlain[0], password) != null)
					{
						UnsafeAdvancedEncryptionManager.GenerateEncryptionInfo(password);
						OptionManager.SaveOptions();
						return true;
					}
					return false;
				}
				else
				{
					return password == OptionManager.Options.ApplicationPassword.FromSecureString();
				}
			}
			else
			{
				password = UnsafeEncryptionManager.CalculateMD5(password);

				string appPassword;
				ExtractLockInfo(out appPassword);

				return (password.NullToEmpty() == (appPassword == null ? string.Empty : appPassword.NullToEmpty()));
			}
		}

		/// <summary>
		/// Delegates the username and password check to the kernel's authentication service.
		/// </summary>
		public static bool ValidateIntegratedSecurity(string username, string password)
		{
			return Daldevel.RemoteDesktopManager.Kernel.Kernel.AuthenticationService.AuthenticateUser(username, password);
		}

		/// <summary>
		/// As a side effect, this also sets the static VersionStamp from the first data source, so
		/// that property ends up matching the stamp returned here.
		/// </summary>
		public static void ExtractLockInfo(out string password)
		{
			password = string.Empty;

			if (OptionManager.Options.DataSources.Length == 0)
				return;

			VersionStamp = OptionManager.Options.DataSources[0].VersionStamp;

			if (string.IsNullOrEmpty(VersionStamp))
				return;

			password = VersionStamp;
		}
	}
}
