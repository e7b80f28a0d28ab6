/*
 * Sets up email two-factor authentication, which works only against an RDM server data source. In
 * server mode it looks up the user's email, makes a new secret and derives a validation code from
 * it. The server interval sets that code's time step. SendConfigurationTwoFactorEmail asks the
 * server to mail the code. Account and Manager are static, so they are shared by every instance
 * and the last Configure call sets them.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class EmailTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public EmailTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_Email;
			this.AuthenticationType = TwoFactorAuthenticationType.Email;
		}

        public static string Account { get; private set; }

		public override bool IsConfigurable => false;

		public override bool SupportServerMode => true;

        public TwoFactorInfo TwoFactorUserInfo { get; private set; }

		private static ISecurityManager Manager { get; set; }
        
        /// <summary>
        /// Does nothing unless the active data source is an RDM server and the info has an account
        /// name.
        /// </summary>
        public static void SendConfigurationTwoFactorEmail(TwoFactorInfo info, Guid userID, ISecurityManager manager)
        {
            if (ConnectionService.DataSource.DataSourceType != DataSourceType.DataSourceRDMServer)
                return;

            if (string.IsNullOrEmpty(info.AccountName))
                return;
            
            var server = (IRDMSConnectionDataSource)ConnectionService.DataSource;
            // A non-empty userID selects the server overload that sends the code for that specific
            // user.
            if (userID != Guid.Empty)
            {
                server.Client.SendValidationCodeEmail(userID, info.AccountName, info.Key);
            }
            else
            {
                server.Client.SendValidationCodeEmail(info.AccountName, info.Key);
            }
        }

        /// <summary>
        /// Stores the account, manager and info before opening the email setup dialog, whose result
        /// is returned.
        /// </summary>
        public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;

			Manager = manager;
			Account = info.AccountName;
			
			TwoFactorUserInfo = info;

            return UIService.ConfigureEmailAuthenticator(info, manager, CanConfigureLater);
		}

		public override void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
		{
			if (dataSource == null)
				return;

			info.AuthenticationType = TwoFactorAuthenticationType.Email;
			// The data source id as an uppercase GUID string becomes the account name.
			info.AccountName = dataSource.ID.ToString().ToUpperInvariant();
		}

		public override void InitializeServerMode(string userInfoID, TwoFactorInfo info, ISecurityManager manager)
		{
			// A null or empty id leaves both the info and CanConfigureLater unchanged.
			if (String.IsNullOrEmpty(userInfoID))
				return;

			Manager = manager;
			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.Email;

	        info.AccountName = GetUserInfoEmail(userInfoID);

			// A new secret is made on each call, so any earlier validation code no longer matches.
			info.Key = GoogleAuthenticatorManager.GenerateSecret();
			// The code comes from the new key and the server's email interval. That interval is 0
			// when the data source is not an RDM server.
			info.ValidationCode = GoogleAuthenticatorManager.GetPassword(info.Key, GetTwoFactorEmailInterval());
		}

		public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
		{
			return Validate(info.Key, info.AccountName);
		}

		private static int GetTwoFactorEmailInterval()
		{
			if (ConnectionService.DataSource.DataSourceType != DataSourceType.DataSourceRDMServer)
				return 0;

			return ((IRDMSConnectionDataSource)ConnectionService.DataSource).Client.GetTwoFactorEmailInterval();
		}

		private static bool Validate(string token, string email)
		{
            return false;
		}

		/// <summary>
		/// Returns an empty string for non-server data sources and null when no user has the given
		/// id.
		/// </summary>
		private string GetUserInfoEmail(string userInfoId)
		{
            if (ConnectionService.DataSource.DataSourceType != DataSourceType.DataSourceRDMServer)
                return string.Empty;

            // Throws FormatException if userInfoId is not a GUID string.
            Guid id = new Guid(userInfoId);
            return ConnectionService.DataSource.Security.GetUsers().Where(u => u.UserSecurity.ID == id).Select(u => u.UserAccount.Email).FirstOrDefault();
        }
	}
}
