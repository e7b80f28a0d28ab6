/*
 * The "no two-factor" choice. It has no setup dialog and supports data source mode. Configuring it
 * clears the info and sets the None type.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class NoTwoFactorDescriptor : BaseTwoFactorDescriptor
	{
		public override bool IsConfigurable => false;

		public override bool SupportDataSourceMode => true;

		public NoTwoFactorDescriptor()
		{
			this.Name = BusinessResources.TwoFactorAuthenticationType_None;
			this.AuthenticationType = TwoFactorAuthenticationType.None;
		}

		public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
		{
			if (info == null)
				return false;

			// Reset runs before the type is set, so no earlier key or account survives.
			info.Reset();
			info.AuthenticationType = TwoFactorAuthenticationType.None;
			return true;
		}
	}
}
