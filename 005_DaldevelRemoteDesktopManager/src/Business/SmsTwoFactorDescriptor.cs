/*
 * Sets up SMS two-factor authentication against an RDM server. Configure stores the phone number,
 * info and manager in static properties, so every instance shares them. InitializeServerMode then
 * uses the stored phone number as the account, makes a new secret and derives a validation code.
 * SendConfigurationTwoFactorSms asks the server to send that code. Configure must therefore have
 * run first, or the account name will be null or a number left from an earlier call.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SmsTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		public static string CellPhone { get; set; }
		public static TwoFactorInfo TwoFactorUserinfo { get; set; }
		public override bool IsConfigurable => false;
        public override bool SupportServerMode => true;
        
        private static ISecurityManager Manager { get; set; }

	public SmsTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_Sms;
			this.AuthenticationType = TwoFactorAuthenticationType.Sms;
		}

		/// <summary>
		/// Returns 0 unless the active data source is an RDM server; otherwise returns the interval
		/// the server client reports.
		/// </summary>
		public static int GetTwoFactorSmsInterval(ISecurityManager manager)
		{
			if (ConnectionService.DataSource.DataSourceType != DataSourceType.DataSourceRDMServer)
				return 0;

			return ((IRDMSConnectionDataSource)ConnectionService.DataSource).Client.GetTwoFactorEmailInterval();
		}

		/// <summary>
		/// Returns null when the data source is not an RDM server or the account name is empty;
		/// otherwise returns the server's Message for the sent code.
		/// </summary>
		public static Message SendConfigurationTwoFactorSms(TwoFactorInfo info, Guid userID, ISecurityManager manager)
		{
			if (ConnectionService.DataSource.DataSourceType != DataSourceType.DataSourceRDMServer)
				return null;

			if (String.IsNullOrEmpty(info.AccountName))
				return null;

			var server = (IRDMSConnectionDataSource)ConnectionService.DataSource;
			// A non-empty userID picks the overload that sends the code for that user.
			if (userID != Guid.Empty)
			{
				return server.Client.SendValidationCodeSms(userID, info.AccountName, info.Key);
			}
			else
			{
				return server.Client.SendValidationCodeSms(info.AccountName, info.Key);
			}
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;

			// The account name is taken as the phone number and kept for a later
			// InitializeServerMode call.
			CellPhone = info.AccountName;
			TwoFactorUserinfo = info;
			Manager = manager;

			return UIService.ConfigureSms(info, manager, this.CanConfigureLater, userID);			
		}

		public override void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
		{
			if (dataSource == null)
				return;

			info.AuthenticationType = TwoFactorAuthenticationType.Sms;
			// The data source id as an uppercase GUID string becomes the account name.
			info.AccountName = dataSource.ID.ToString().ToUpperInvariant();
		}

		public override void InitializeServerMode(string userInfoID, TwoFactorInfo info, ISecurityManager manager)
		{
			if (String.IsNullOrEmpty(userInfoID))
				return;

			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.Sms;
			// Reads the static phone number set by the last Configure, not anything derived from
			// userInfoID.
			info.AccountName = CellPhone;
			// A new secret is made on each call, and the validation code is derived from it and
			// the server interval.
			info.Key = GoogleAuthenticatorManager.GenerateSecret();
			info.ValidationCode = GoogleAuthenticatorManager.GetPassword(info.Key, GetTwoFactorSmsInterval(manager));
			// This cast throws InvalidCastException unless the active data source implements the
			// RDM server interface.
			info.IsTwilio = ((IRDMSConnectionDataSource)ConnectionService.DataSource).ServerInfo.Is2FATwilioActivated;
		}

		public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
		{
			return Validate(info.Key, info.AccountName);
		}

		private static bool Validate(string token, string phone)
		{
            return false;
		}
	}
}
