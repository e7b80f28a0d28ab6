/*
 * Runs Duo two-factor setup and sign-in checks. Initialize stores the user name that Configure
 * later passes to the setup dialog. InitializeDataSourceMode or InitializeServerMode sets the
 * usage mode and data source, and validation relies on them. Validation either asks the server for
 * the user's Duo devices or, in database mode, runs a Duo preauthentication with the data source's
 * keys. It then has the user pick a device and approve the login.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DuoTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		/// <summary>
		/// Uses the Google Authenticator name override option when it is set. Otherwise it uses the
		/// application name with the spaces removed, so "My App" becomes "MyApp".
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

		public BaseConnectionDataSource DataSource { get; set; }

		public override bool SupportDataSourceMode => true;

		private ISecurityManager Manager { get; set; }

		private TwoFactorUsageMode TwoFactorUsageMode { get; set; }

		private string UserName { get; set; }

		public DuoTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_Duo;
			this.AuthenticationType = TwoFactorAuthenticationType.Duo;
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;
				
			Manager = manager;

			return UIService.ConfigureDuo(info, CanConfigureLater, DataSource, TwoFactorUsageMode, Manager, UserName);
		}

		/// <summary>
		/// Must run before Configure for the setup dialog to receive a user name.
		/// </summary>
		public void Initialize(string userName)
		{
			UserName = userName;
		}

		public override void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
		{
			// The data source and the Database mode are stored even when dataSource is null; only
			// the info changes are skipped.
			DataSource = dataSource;
			TwoFactorUsageMode = TwoFactorUsageMode.Database;

			if (dataSource == null)
			{
				return;
			}

			info.AuthenticationType = TwoFactorAuthenticationType.Duo;
			// The account name is the data source id as an uppercase GUID string.
			info.AccountName = dataSource.ID.ToString().ToUpperInvariant();
		}

		public override void InitializeServerMode(string username, TwoFactorInfo info, ISecurityManager manager)
		{
			// Server mode clears any data source left from an earlier data-source-mode call.
			DataSource = null;
			Manager = manager;
			TwoFactorUsageMode = TwoFactorUsageMode.Server;


			// With no user name the mode is still Server, but CanConfigureLater and the info
			// fields stay untouched.
			if (string.IsNullOrEmpty(username)) return;

			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.Duo;
			info.AccountName = username;
		}

		public override bool ValidateApplicationMode()
		{
			// Uses whatever data source and mode the last Initialize call left on this instance.
			return Validate(AccountName, DataSource, TwoFactorUsageMode);			
		}

		public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
		{
			// Overwrites the stored data source and forces Database mode before validating.
			DataSource = dataSource;
			TwoFactorUsageMode = TwoFactorUsageMode.Database;

			return Validate(info.AccountName, DataSource, TwoFactorUsageMode);			
		}

		private static bool Validate(string accountName, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode)
		{
			DuoDevice[] devices;

			if (twoFactorUsageMode == TwoFactorUsageMode.Server)
			{
				// The server path casts the active data source to the RDM server interface and
				// gets the devices registered for the account.
				devices = ((IRDMSConnectionDataSource)ConnectionService.DataSource)
					.Client.GetDuoDevices(accountName);
			}
			else
			{
				// All three Duo settings on the data source are required; if any one is null or
				// empty, validation fails without contacting Duo.
				if (string.IsNullOrEmpty(dataSource.DuoIntegrationKey) || string.IsNullOrEmpty(dataSource.DuoSecretKey) || string.IsNullOrEmpty(dataSource.DuoApiHostname))
				{
					return false;
				}

				// Global Duo settings are set just before the preauthentication call that relies
				// on them.
				DuoManager.SetSettings(dataSource.DuoIntegrationKey, dataSource.DuoSecretKey, dataSource.DuoApiHostname);
				var preauthResponse=DuoManager.Preauthentication(accountName, NetworkUtils.GetPublicIPAddress(), string.Empty);
				// Allow returns true without any prompt and Deny returns false; any other result
				// goes on to device selection.
				if (preauthResponse.DuoPreAuthResult == DuoPreAuthResult.Allow)
				{
					return true;
				}
				if (preauthResponse.DuoPreAuthResult == DuoPreAuthResult.Deny)
				{
					return false;
				}

				devices = preauthResponse.Devices.ToArray();
			}

			// An account with no devices cannot be validated.
			if (devices.Length == 0)
			{
				return false;
			}

			DuoDevice device;
			// With a single device no choice is shown; with several, the user picks one.
			if (devices.Length == 1)
			{
				device = devices[0];
			}
			else
			{
				device = UIService.SelectDuoDevice(devices);
			}

			// The final answer comes from the Duo login dialog's IsAllowed flag for the chosen
			// device.
			var response = UIService.ShowDuoAuthenticationLogin(device, twoFactorUsageMode, accountName);
			return response.IsAllowed;
		}
	}
}
