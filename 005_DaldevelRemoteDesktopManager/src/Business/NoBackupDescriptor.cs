/*
 * Represents the choice of no backup. It sets only its localized name and keeps every base
 * default.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Properties;

	/// <summary>
	/// No backup descriptor
	/// </summary>
	public class NoBackupDescriptor : BackupDescriptor
	{
		public NoBackupDescriptor()
			: base(BackupConnectionType.None)
		{
			this.Name = BusinessResources.BackupConnectionType_None;
		}
	}
}
