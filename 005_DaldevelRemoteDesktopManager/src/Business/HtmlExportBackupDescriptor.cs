/*
 * Registers an HTML backup type under its localized name. It inherits every default behaviour, so
 * it reports as not configured and its Backup returns false.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Business.DataSources;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.Utils;

	/// <summary>
	/// HTML backup descriptor
	/// </summary>
	public class HtmlExportBackupDescriptor : BackupDescriptor
	{
		public HtmlExportBackupDescriptor()
			: base(BackupConnectionType.Html)
		{
			this.Name = BusinessResources.BackupConnectionType_Html;
		}
	}
}
