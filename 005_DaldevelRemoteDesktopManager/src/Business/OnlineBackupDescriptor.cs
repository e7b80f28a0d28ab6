/*
 * Backs up to and restores from the online service reached through Kernel.RDMOService. It counts
 * as configured when the data source names an online backup target, and as connected when the
 * service is logged in. EnsureReady falls back to the backup subscription view when not logged in.
 * GetHistory and Restore use the configured target name unless Restore is given another one.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Business.DataSources;
	using Daldevel.RemoteDesktopManager.Business.Entities;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.Utils;

	/// <summary>
	/// Online backup descriptor
	/// </summary>
	public class OnlineBackupDescriptor : BackupDescriptor
	{
		public OnlineBackupDescriptor()
			: base(BackupConnectionType.Online)
		{
			this.Name = BusinessResources.BackupConnectionType_Online;

			this.SmallImage = ImageResources.RibbonRDMOBackupSmall;
			this.LargeImage = ImageResources.RibbonRDMOBackupLarge;
		}

		public override string DestinationName
		{
			get
			{
				return Kernel.ConnectionService.DataSource.OnlineBackupDataSourceName;
			}
		}

		public override bool IsConfigured
		{
			get
			{
				return !string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.OnlineBackupDataSourceName);
			}
		}

		public override bool IsConnected
		{
			get
			{
				return Kernel.RDMOService.IsLogged;
			}
		}

		public override bool IsSupported
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource != null &&
					Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.SupportBackup;
			}
		}
		public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
		{
			// The go-offline guard is raised for the duration of the service call. The finally
			// block lowers it again even if Backup throws. Only a Success result counts as a
			// completed backup.
			try
			{
				Kernel.RDMOService.DisableGoOfflineFromLucidLogin = true;
				return Kernel.RDMOService.Backup(dataSource, connections, entryCount, itemCount, manualBackup) == RDMOSaveBackupResult.Success;
			}
			finally
			{
				Kernel.RDMOService.DisableGoOfflineFromLucidLogin = false;
			}
		}

		public override bool EnsureReady()
		{
			if (this.IsConnected)
			{
				return true;
			}

			// When not logged in, readiness depends on whatever ViewBackupSubscription returns.
			return Kernel.ActionService.ViewBackupSubscription();
		}

		public RDMOBackupHistory[] GetHistory()
		{
			if (!this.IsConfigured)
			{
				return null;
			}

			return Kernel.RDMOService.GetBackupHistory(Kernel.ConnectionService.DataSource.OnlineBackupDataSourceName);
		}

		/// <summary>
		/// Restore connections from the backups (Online only for now)
		/// </summary>
		public override Connection[] Restore(string historyId, string dataSourceName = null)
		{
			// Restore online backup
			int hId = StringUtils.ToInt(historyId, -1);
			// ToInt is given -1 as its fallback. Any history id that ends up negative returns null
			// without contacting the service.
			if (hId < 0)
			{
				return null;
			}

			// A null or empty name falls back to the current data source's online backup target.
			if (string.IsNullOrEmpty(dataSourceName))
			{
				dataSourceName = Kernel.ConnectionService.DataSource.OnlineBackupDataSourceName;
			}

			return Kernel.RDMOService.Restore(dataSourceName, hId);
		}

		/// <summary>
		/// Ask to configured data source
		/// </summary>
		public override bool ValidateDataSource(BaseConnectionDataSource dataSource)
		{
			if (string.IsNullOrEmpty(dataSource.OnlineBackupDataSourceName))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupOnlineNameIsNotSpecified);
				return false;
			}
			// After the name check, the base implementation is used, which always accepts.
			return base.ValidateDataSource(dataSource);
		}
	}
}
