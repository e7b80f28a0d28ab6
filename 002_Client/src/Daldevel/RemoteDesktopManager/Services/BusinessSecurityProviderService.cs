/*
 * Connects the shared-password and certificate security providers to the application's prompts,
 * messages and local storage. The four Configure*Provider methods that take only a provider and a
 * data source check the provider's concrete type: on a match they wrap the data source in a
 * result, and otherwise they return null. The client configuration methods prompt the user for a
 * passphrase and validate it against the provider configuration, retrying on failure. They then
 * optionally save key data to the data source. The current and legacy paths differ in what they
 * validate and store: the current path derives a key and stores it Base64-encoded, while the
 * legacy path validates a prepared passphrase but stores the text as typed.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Security;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
	using Daldevel.RemoteDesktopManager.Kernel;

	public class BusinessSecurityProviderService : IBusinessSecurityProviderService
	{
		/// <summary>
		/// A provider of any other type gives null rather than a result, so callers can tell a type
		/// mismatch apart from a configured source.
		/// </summary>
		public SecurityProviderConfigurationResult ConfigureCertificateProvider(ISecurityProvider provider, IConnectionDataSource dataSource)
		{
			if (!(provider is CertificateSecurityProvider))
			{
				return null;
			}

			return new SecurityProviderConfigurationResult(dataSource, false);
		}

		/// <summary>
		/// Configure passphrase for a client
		/// </summary>
		public bool ConfigureClientSharedPasswordProvider(ISecurityProvider provider, IConnectionDataSource dataSource, object configuration, bool persist = true)
		{
			// Both type checks must pass before any prompt is shown; a wrong provider or
			// configuration type returns false silently.
			if (!(provider is SharedPasswordSecurityProvider securityProvider))
			{
				return false;
			}

			if (!(configuration is SharedPasswordSecurityProviderConfiguration providerConfig))
			{
				return false;
			}

			var result = false;

			// Try to prompt for the password N times
			const int numOfRetry = 5;

			// Allows up to five prompts. Each rejected passphrase shows an error and prompts
			// again, and after the fifth rejection the loop ends with result still false.
			for (int i = 0; i < numOfRetry; ++i)
			{
				var prompt = Kernel.UIService.ShowSharePasswordPrompt();
				// A cancel on any attempt ends at once with false, even after earlier wrong
				// entries.
				if (prompt.Canceled)
				{
					// Canceling the prompt cancels the save/load operation
					return false;
				}

				// The typed passphrase is turned into derived key bytes and Base64-encoded. This
				// encoded string, not the typed text, is both validated and persisted.
				var passphrase = Convert.ToBase64String(UnsafeAdvancedEncryptionManager.DerivePasswordWithoutSalt(prompt.Passphrase));

				if (securityProvider.Validate(providerConfig, passphrase.ToSecureString()))
				{
					// With persist false the passphrase is only checked, and nothing is written to
					// the data source.
					if (persist)
					{
						SharedPasswordSecurityProvider.SaveKeyData(dataSource, passphrase);
					}

					result = true;
					break;
				}
				else
				{
					UIManager.ShowErrorMessage(MsgResources.ThePassphraseEnteredIsInvalid);
				}
			}

			return result;
		}

		public bool ConfigureClientSharedPasswordProviderLegacy(ISecurityProvider provider, IConnectionDataSource dataSource, object configuration, bool persist = true)
		{
			if (!(provider is SharedPasswordSecurityProviderLegacy))
			{
				return false;
			}

			if (!(configuration is SharedPasswordSecurityProviderConfigurationLegacy providerConfig))
			{
				return false;
			}

			var result = false;

			// Try to prompt for the passphrase N times
			const int numOfRetry = 5;

			for (int i = 0; i < numOfRetry; ++i)
			{
				var prompt = Kernel.UIService.ShowSharePasswordPrompt();
				if (prompt.Canceled)
				{
					// Canceling the prompt cancels the save/load operation
					return false;
				}

				// The configuration's PassphraseStamp is compared with the output of
				// PreparePassphrase on the typed text. SaveKeyData below still receives the raw
				// typed passphrase, not the prepared value.
				if (SharedPasswordSecurityProviderLegacy.Validate(providerConfig.PassphraseStamp, SharedPasswordSecurityProviderLegacy.PreparePassphrase(prompt.Passphrase)))
				{
					if (persist)
					{
						SharedPasswordSecurityProviderLegacy.SaveKeyData(dataSource, prompt.Passphrase);
					}

					result = true;
					break;
				}
				else
				{
					UIManager.ShowErrorMessage(MsgResources.ThePassphraseEnteredIsInvalid);
				}
			}

			return result;
		}

		public SecurityProviderConfigurationResult ConfigureSharedPasswordProvider(ISecurityProvider provider, IConnectionDataSource dataSource)
		{
			if (!(provider is SharedPasswordSecurityProvider))
			{
				return null;
			}

			return new SecurityProviderConfigurationResult(dataSource, false);
		}

		public SecurityProviderConfigurationResult ConfigureSharedPasswordProviderLegacy(ISecurityProvider provider, IConnectionDataSource dataSource)
		{
			if (!(provider is SharedPasswordSecurityProviderLegacy))
			{
				return null;
			}

			return new SecurityProviderConfigurationResult(dataSource, false);
		}

		public void EncryptPassphraseFiles(bool oldApplicationPasswordEncrypt)
		{
		}

		/// <summary>
		/// The data source argument is ignored, so every data source resolves to the same local
		/// application directory.
		/// </summary>
		public string GetConfigurationPath(IConnectionDataSource dataSource)
		{
			return FileManager.LocalApplicationDirectory;
		}
	}
}
