/*
 * RADIUS two-factor option. Configure accepts it at once without showing any dialog.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RadiusTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		public RadiusTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_Radius;
			this.AuthenticationType = TwoFactorAuthenticationType.Radius;
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			return true;			
		}

		/// <summary>
		/// Only server mode is set up here. A user name is required; it becomes the account name
		/// and lets configuration be completed later.
		/// </summary>
		public override void InitializeServerMode(string userName, TwoFactorInfo info, ISecurityManager manager)
		{
			if (String.IsNullOrEmpty(userName))
				return;

			CanConfigureLater = true;
			info.AuthenticationType = TwoFactorAuthenticationType.Radius;
			info.AccountName = userName;
		}
	}
}
