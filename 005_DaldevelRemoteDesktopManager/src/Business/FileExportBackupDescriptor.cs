/*
 * Writes a backup of the connections to a local file. The directory and file name come from the
 * current data source, with global variables expanded through VariableManager.FormatGlobal.
 * GetFileName turns slashes into dashes and guarantees the ".rdm" extension. Backup first runs
 * ValidateDataSource, which shows a message and stops on the first failed check. It then encrypts
 * the connection text with the data source's master key when one is set, and overwrites the
 * destination file.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using System;
	using System.IO;

	using Daldevel.RemoteDesktopManager.Business.DataSources;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.Utils;

	/// <summary>
	/// File backup descriptor
	/// </summary>
	public class FileExportBackupDescriptor : BackupDescriptor
	{
		public FileExportBackupDescriptor()
			: base(BackupConnectionType.File)
		{
			this.Name = BusinessResources.BackupConnectionType_File;
		}

		public string Destination
		{
			get
			{
				// Returns an empty string when either setting is blank. Otherwise it returns the
				// path with variables expanded, which is the path Backup writes to.
				if (string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupFileName) ||
					string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupDirectory))
				{
					return string.Empty;
				}

				return FileUtils.Combine(
					ReplaceVariables(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupDirectory),
					ReplaceVariables(GetFileName(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupFileName)));
			}
		}

		public override string DestinationName
		{
			get
			{
				if (string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupFileName) ||
					string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupDirectory))
				{
					return string.Empty;
				}

				// Unlike Destination, this path keeps the raw, unexpanded settings, so variable
				// placeholders appear as typed.
				return Daldevel.Utils.FileUtils.Combine(
					Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupDirectory,
					GetFileName(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupFileName));
			}
		}

		public override bool IsConfigured
		{
			get
			{
				var backupFileName = ReplaceVariables(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupFileName);
				var backupDirectory = ReplaceVariables(Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DataSource.BackupDirectory);

				if (string.IsNullOrEmpty(backupFileName) || 
					string.IsNullOrEmpty(backupDirectory))
				{
					return false;
				}

				// The directory is resolved to a full path before checking, so a relative setting
				// is checked against the process's current directory.
				if (!Directory.Exists(Path.GetFullPath(backupDirectory)))
				{
					return false;
				}

				return true;
			}
		}

		public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
		{
			// Nothing is written unless every validation step passes. Each failing step has
			// already shown its own message to the user.
			if (!ValidateDataSource(dataSource))
			{
				return false;
			}

			// Double-checking the masterkey all the time is required, since it can be set to another value in the setting form.
			var backupMasterkey = dataSource.BackupMasterkey;

			// The text to write starts as the plain connection text and is replaced by its
			// encrypted form only when a master key is present.
			var result = connections;

			if (!string.IsNullOrEmpty(backupMasterkey))
			{
				result = Kernel.UnsafeEncryptionService.EncryptWithSalt(
					connections,
					backupMasterkey,
					Guid.Empty.ToString());
			}

			File.WriteAllText(this.Destination, result);
			return true;
		}

		/// <summary>
		/// Ask to configured data source
		/// </summary>
		public override bool ValidateDataSource(BaseConnectionDataSource dataSource)
		{
			// The checks run in a fixed order: blank file name, blank directory, missing directory
			// after variable expansion, invalid file path, then blank master key. Only the first
			// failure is reported.
			if (string.IsNullOrEmpty(dataSource.BackupFileName))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupFileNameIsInvalid);
				return false;
			}

			if (string.IsNullOrEmpty(dataSource.BackupDirectory))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupDestinationDoesNotExist);
				return false;
			}

			var directory = ReplaceVariables(dataSource.BackupDirectory);
			var filename = ReplaceVariables(GetFileName(dataSource.BackupFileName));

			if (!Directory.Exists(directory))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupDestinationDoesNotExist + "\r\n\r\n" + directory);
				return false;
			}

			if (!FileUtils.IsFilePathValid(filename))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupFileNameIsInvalid + "\r\n\r\n" + filename);
				return false;
			}

			if (string.IsNullOrEmpty(dataSource.BackupMasterkey))
			{
				Kernel.UIService.ShowValidationMessage(MsgResources.BackupMasterkeyIsEmpty);
				return false;
			}
			return true;
		}

		private static string GetFileName(string backupFileName)
		{
			// For example, "daily/rdm" becomes "daily-rdm.rdm". Because the comparison is done on
			// a lowercased copy, "Backup.RDM" is kept as is and not given a second extension.
			string fileName = StringUtils.NullToEmpty(backupFileName);
			fileName = fileName.Replace("/", "-");

			if (!fileName.ToLowerInvariant().EndsWith(BackupExtension, StringComparison.InvariantCulture))
			{
				fileName += BackupExtension;
			}

			return fileName;
		}

		private static string ReplaceVariables(string value)
		{
			return VariableManager.FormatGlobal(value);
		}

		public static readonly string BackupExtension = ".rdm";
	}
}
