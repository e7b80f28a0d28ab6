/*
 * Defines the default backup target that each concrete backup type overrides. By default it is not
 * configured, counts as connected, does nothing on Backup or Restore and accepts any data source.
 * Its only live check, IsSupported, asks the current data source whether it supports backup. A
 * caller would typically check IsSupported and IsConfigured, then EnsureReady, then
 * ValidateDataSource before calling Backup.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Business.DataSources;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.Utils;
	using Core.Graphics;

	/// <summary>
	/// Backup descriptor
	/// </summary>
	public class BackupDescriptor
	{
		public BackupDescriptor(BackupConnectionType backupConnectionType)
		{
			this.SubType = string.Empty;
			this.BackupConnectionType = backupConnectionType;
		}

		public BackupConnectionType BackupConnectionType
		{
			get;
			private set;
		}

		public virtual string DestinationName
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Uses the runtime type name, so each subclass gets a distinct ID without overriding it,
		/// e.g. "OnlineBackupDescriptor" for that subclass.
		/// </summary>
		public string ID
		{
			get
			{
				return this.GetType().Name;
			}
		}

		public virtual bool IsConfigured
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsConnected
		{
			get
			{
				return true;
			}
		}

		public bool IsExpired
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsSupported
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource != null &&
					Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.SupportBackup;
			}
		}

		public IImage LargeImage
		{
			get;
			protected set;
		}

		public string Name
		{
			get;
			protected set;
		}

		public IImage SmallImage
		{
			get;
			protected set;
		}

		/// <summary>
		/// Reads go through NullToEmpty, so callers get an empty string even if a subclass stores
		/// null.
		/// </summary>
		public string SubType
		{
			get
			{
				return StringUtils.NullToEmpty(this.subType);
			}
			protected set
			{
				this.subType = value;
			}
		}

		public virtual bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
		{
			return false;
		}

		/// <summary>
		/// Subclasses that need no setup step inherit this, so readiness is simply whatever
		/// IsConnected reports.
		/// </summary>
		public virtual bool EnsureReady()
		{
			return this.IsConnected;
		}

		/// <summary>
		/// Restore connections from the backups (Online only for now)
		/// </summary>
		public virtual Connection[] Restore(string historyId, string dataSourceName = null)
		{
			// Nothing to do
			return null;
		}

		/// <summary>
		/// Ask to configured data source
		/// </summary>
		public virtual bool ValidateDataSource(BaseConnectionDataSource dataSource)
		{
			return true;
		}

		private string subType;
	}
}
