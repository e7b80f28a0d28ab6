/*
 * Overrides the database security source's capability flags with constant answers, so every
 * property returns the same value regardless of runtime state.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public class SQLiteSecuritySubDataSource : DatabaseSecuritySubDataSource
	{
		public override bool IsOfflineTwoFactorSupported => true;
		public override bool IsSecurityGroupSupported => false;
		public override bool IsSupported => false;
		/// <summary>
		/// Administrator rights are reported unconditionally, while users, security groups and
		/// Windows authentication are switched off.
		/// </summary>
		public override bool IsSystemAdministrator => true;
		public override bool IsUserSupported => false;
		public override bool IsWindowsAuthenticationSupported => false;
	}
}
