/*
 * Handles access to 1Password, both by opening local keychain files and by logging in to the web
 * service. Keychain passwords typed at a prompt go into a static per-database cache, so later
 * opens skip the prompt. A connection's own stored password is used directly unless it is set to
 * always prompt. Web logins go through the PasswordManagerAccess client with two nested helpers:
 * one answers its two-factor prompts through the UI service, the other keeps its remember-me data
 * as "identifier|value" strings in the OnePasswordWebRememberMeList option. A successful web login
 * also replaces the shared Vaults list.
 */
using Daldevel.RemoteDesktopManager.Business;
using OnePasswordManagement;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.OnePassword.Ui;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using Core;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public static class OnePasswordManager
	{
		public enum OnePasswordStatus
		{
			Running,
			NotInstalled,
			NotRunning,
			UserAbort,
			WrongVersion
		}

		/// <summary>
		/// Replaced by each successful Initialize call; a failed login leaves the previous value in
		/// place.
		/// </summary>
		public static PasswordManagerAccess.OnePassword.VaultInfo[] Vaults { get; set; }

		private static readonly string encryptionKey = "ONE_PASSWORD_OBFUSCATION_KEY_PLACEHOLDER";

		/// <summary>
		/// Keyed by the database name exactly as passed, with no variable expansion, so two
		/// spellings of one path get separate entries.
		/// </summary>
		private static readonly Dictionary<string, SecureString> OnePasswordCredentialCache = new Dictionary<string, SecureString>();

		/// <summary>
		/// A later password for the same name replaces the earlier one.
		/// </summary>
		public static void AddDatabasePassword(string databaseName, SecureString password)
		{
			if (OnePasswordCredentialCache.ContainsKey(databaseName))
			{
				OnePasswordCredentialCache[databaseName] = password;
			}
			else
			{
				OnePasswordCredentialCache.Add(databaseName, password);
			}
		}

		public static SecureString GetDatabasePassword(string databaseName)
		{
			// Returns null rather than throwing when no password is cached for the name.
			return OnePasswordCredentialCache.ContainsKey(databaseName) ? OnePasswordCredentialCache[databaseName] : null;
		}

		public static Keychain GetKeyChain(string databaseName, string password)
		{
			// Variables in the name are expanded before the keychain is opened; a failure to open
			// is logged and yields null.
			string path = VariableManager.ExpandVariables(databaseName);
			try
			{
				return new Keychain(path, password);
			}
			catch (ArgumentException ex)
			{
				LogManager.LogSilentError(ex);
			}
			return null;
		}

		public static Keychain GetKeyChain(string databaseName)
		{
			// A cached password is tried without prompting; if it no longer opens the keychain,
			// the result is null and the cache entry stays.
			if (HasDatabasePassword(databaseName))
			{
				try
				{
					return new Keychain(databaseName, OnePasswordCredentialCache[databaseName].SecureStringToString());
				}
				catch (ArgumentException ex)
				{
					LogManager.LogSilentError(ex);
				}
				return null;
			}

			var passwordResult = Kernel.UIService.ShowOnePasswordLogin(databaseName);

			if (passwordResult.Canceled)
			{
				return null;
			}

			// The passphrase is cached only once the keychain opens, and later calls reuse it
			// without prompting.
			try
			{
				var keyChain = new Keychain(databaseName, passwordResult.Passphrase);
				AddDatabasePassword(databaseName, passwordResult.Passphrase.ToSecureString());
				return keyChain;
			}
			catch (ArgumentException ex)
			{
				LogManager.LogSilentError(ex);
			}
			return null;
		}

		public static Keychain GetKeyChain(CredentialsConnection credentialsConnection)
		{
			if (string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabase))
			{
				return null;
			}
			else
			{
				// The stored password is bypassed when the connection asks to always prompt or has
				// none, and the cached-or-prompt overload is used instead.
				if (credentialsConnection.OnePasswordAlwaysPromptForPassword || string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabasePassword))
				{
					return GetKeyChain(credentialsConnection.OnePasswordDatabase);
				}
				else
				{
					try
					{
						return new Keychain(credentialsConnection.OnePasswordDatabase, credentialsConnection.OnePasswordDatabasePassword);
					}
					catch (ArgumentException ex)
					{
						LogManager.LogSilentError(ex);
					}
				}
				return null;
			}
		}

		public static bool HasDatabasePassword(string databaseName)
		{
			return OnePasswordCredentialCache.ContainsKey(databaseName);
		}

		public class OnePasswordSecureStorage : ISecureStorage
		{
			private readonly string identifier;

			public OnePasswordSecureStorage(string identifier)
			{
				this.identifier = identifier;
			}

			public string LoadString(string name)
			{
				var prefix = this.identifier;

				// The first entry that starts with the identifier is used. It is decoded with
				// encryptionKey only when it splits into exactly two non-empty parts around "|";
				// otherwise the search goes on, and null comes back if nothing fits.
				foreach (string s in OptionManager.OptionExtension.OnePasswordWebRememberMeList)
				{
					if (s.StartsWith(prefix))
					{
						var split = s.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
						if (split.Length == 2)
						{
							return ObfuscationUtils.Deobfuscate(split[1], encryptionKey);
						}
					}
				}

				return null;
			}

			public void StoreString(string name, string value)
			{
				var prefix = this.identifier;

				var rememberMe = OptionManager.OptionExtension.OnePasswordWebRememberMeList;

				// Scanning from the end updates the last matching entry in place; if none matches,
				// a new entry is appended to the list.
				for (int i = rememberMe.Count - 1; i >= 0; i--)
				{
					if (rememberMe[i].StartsWith(prefix))
					{
						rememberMe[i] = prefix + "|" + value.Obfuscate(encryptionKey);
						return;
					}
				}

				rememberMe.Add(prefix + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey));
			}
		}

		public class OnePasswordUI : IUi, IDuoUi
		{
			public Passcode ProvideGoogleAuthPasscode()
			{
				// Google Authenticator prompts offer the remember-me choice, while Duo passcode
				// prompts do not.
				return ProvideTwoFactor(true, PasswordManagerAccessTwoFactorMode.GoogleAuth);
			}

			public PasswordManagerAccess.Common.DuoChoice ChooseDuoFactor(PasswordManagerAccess.Common.DuoDevice[] devices)
			{
				var check = Kernel.UIService.ShowPasswordManagerAccessDuo2FA(devices, true, false, false);

				// Cancelling the device choice returns null to the client.
				if (check.Canceled)
				{
					return null;
				}
				else
				{
					return new PasswordManagerAccess.Common.DuoChoice(check.DuoDevice, check.DuoFactor, false);
				}
			}

			public string ProvideDuoPasscode(PasswordManagerAccess.Common.DuoDevice dvice)
			{
				return ProvideTwoFactor(false, PasswordManagerAccessTwoFactorMode.DuoSecurity).Code;
			}

			public void UpdateDuoStatus(PasswordManagerAccess.Common.DuoStatus status, string text)
			{
				// Left blank intentionally
			}

			private Passcode ProvideTwoFactor(bool rememberMeVisible, PasswordManagerAccessTwoFactorMode mode)
			{
				// A cancelled dialog yields null; otherwise the entered code and the remember flag
				// are handed back.
				var check = Kernel.UIService.ShowPasswordManagementTwoFactorLogin(mode, rememberMeVisible);

				if (check.Canceled)
				{
					return null;
				}
				else
				{
					return new Passcode(check.Result, check.Remember);
				}
			}
		}

		public static PasswordManagerAccess.OnePassword.Session Initialize(string username, string password, string accountKey, string uuid, string url)
		{
			try
			{
				url = Regex.Replace(url, @"https://|http://", "", RegexOptions.IgnoreCase).TrimEnd('/');

				// Domain is required
				if (string.IsNullOrEmpty(url))
				{
					return null;
				}

				// The storage identifier is a SHA hash of username plus domain, so each account
				// and domain pair keeps its own remember-me entry.
				var session = PasswordManagerAccess.OnePassword.Client.LogIn(username, password, accountKey, uuid, url, new OnePasswordUI(), new OnePasswordSecureStorage((username + url).CreateSHAHash()));
				Vaults = PasswordManagerAccess.OnePassword.Client.ListAllVaults(session);

				return session;
			}
			catch (Exception ex)
			{
				// Any failure, including a rejected login, is logged and returns null.
				LogManager.LogDebug(ex);
			}

			return null;
		}

		public static PasswordManagerAccess.OnePassword.Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint)
		{
			try
			{
				var region = PasswordManagerAccess.OnePassword.Client.Region.Global;
				// Auto and Global both map to the global region; any other endpoint keeps the
				// Global default set above.
				switch (webEndpoint)
				{
					case OnePasswordWebEndpoint.Auto:
					case OnePasswordWebEndpoint.Global:
						region = PasswordManagerAccess.OnePassword.Client.Region.Global;
						break;
					case OnePasswordWebEndpoint.Browser_One:
						region = PasswordManagerAccess.OnePassword.Client.Region.Europe;
						break;
					case OnePasswordWebEndpoint.Browser_Ca:
						region = PasswordManagerAccess.OnePassword.Client.Region.Canada;
						break;
				}

				var domain = PasswordManagerAccess.OnePassword.Client.GetDomain(region);

				// Here the hash uses the region name instead of a domain, so its remember-me
				// entries are separate from those of the URL overload.
				var session = PasswordManagerAccess.OnePassword.Client.LogIn(username, password, accountKey, uuid, domain, new OnePasswordUI(), new OnePasswordSecureStorage((username + region.ToString()).CreateSHAHash()));
				Vaults = PasswordManagerAccess.OnePassword.Client.ListAllVaults(session);

				return session;
			}
			catch (Exception ex)
			{
				LogManager.LogError(ex);
			}

			return null;
		}

		public static KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection)
		{
			Keychain keyChain = null;

			if (!String.IsNullOrEmpty(credentialConnection.OnePasswordDatabase))
			{
				try
				{
					keyChain = GetKeyChain(credentialConnection);
				}
				catch (ArgumentException ex)
				{
					// Only an ArgumentException about the folder shows a message; others of that
					// type fall through with keyChain still null and end at the check below.
					if (ex.ParamName == "folder")
					{
						LogManager.LogSilentError(ex);
						Kernel.UIService.ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);
						return null;
					}
				}
				catch (Exception ex)
				{
					LogManager.LogSilentError(ex);
					return null;
				}
			}

			if (keyChain == null)
			{
				LogManager.LogSilentError("Unable to get KeyChain");
				return null;
			}

			var uuid = string.Empty;
			var check = Kernel.UIService.ShowSelectOnePasswordEntry(credentialConnection);

			// A cancelled selection leaves uuid empty, and the lookup still runs with it.
			if (!check.Canceled)
			{
				uuid = check.UuId;
			}

			KeychainItem item;
			// When no item matches, the user is told it may have been deleted and null is
			// returned.
			if (!keyChain.TryGetItem(uuid, out item))
			{
				LogManager.LogSilentError("Unable to find credential in 1Password : " + credentialConnection.OnePasswordName);
				Kernel.UIService.ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);
				return null;
			}

			return item;
		}
	}
}
