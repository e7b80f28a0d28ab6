/*
 * Reports figures about the active data source, its users and roles, and the root connection's
 * view override. Each property reads the managers again on every access and caches nothing.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Services
{
	class BusinessSecurityScoreService : IBusinessSecurityScoreService
	{
		/// <summary>
		/// The type test alone already yields false for a null data source; the explicit null check
		/// does not change the result.
		/// </summary>
		public bool IsDVLS => DataSourceManager.DataSource != null && DataSourceManager.DataSource is RDMSConnectionDataSource;

		public bool IsEnterpriseDataSource
		{
			get
			{
				if (DataSourceManager.DataSource == null)
				{
					return false;
				}

				// A data source counts as enterprise only if it is advanced and its usage is Full;
				// an advanced source with any other usage gives false.
				return DataSourceManager.DataSource.IsAdvancedDataSource && DataSourceManager.DataSource.DataSourceUsage == DataSourceUsage.Full;
			}
		}

		public int RoleCount => RoleManager.GetAllRoles().Length;

		public bool RootIsNeverView => RootConnectionManager.RootConnection.Security.ViewOverride == SecurityRoleOverride.Never;

		/// <summary>
		/// Each user count enumerates the full user list again, so reading all three counts fetches
		/// the users three times.
		/// </summary>
		public int UserAdministratorCount => UserManager.GetAllUsers().Count(x => x.UserSecurity.IsAdministrator);

		public int UserCount => UserManager.GetAllUsers().Length;

		public int UserEmailCount => UserManager.GetAllUsers().Count(x => !string.IsNullOrEmpty(x.UserAccount.Email));

		public ISecurityProvider SecurityProvider => EngineCurrencyManager.DataSourceEngine.SecurityProvider;
	}
}
