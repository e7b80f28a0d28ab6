/*
 * Keeps the application's main option object and its extension object as lazily created static
 * state, reads them from serialized files at startup and writes them back with a backup copy.
 * Loading runs through DoLoadOption: it seeds a missing current file from another location,
 * deserializes it, falls back to the backup on failure, migrates it up to the running version and
 * applies first-run defaults, saving if anything changed. LoadOptions then pushes loaded values
 * into other managers. Saving copies a valid current file to the backup before serializing, then
 * retries once if the written file is not valid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class OptionManager
    {
	    public enum IsDevelopmentComputerOverrideValue
	    {
		    None,
		    True,
		    False
	    }

		/// <summary>
		/// Raised by InitializeOptions, with the Option instance as sender, when it has no data
		/// sources. When any handler is attached, it replaces the built-in SQLite default source
		/// entirely.
		/// </summary>
		public static event EventHandler OnInitializeOptions;

		/// <summary>
		/// Scans the raw file text instead of Options, so it can be checked before options are
		/// deserialized. IndexOf &gt; 0 treats a match at position 0 as absent, and a missing file
		/// gives false.
		/// </summary>
		public static bool AllowMultiInstance => File.Exists(FileManager.CurrentOptionFileName) && FileUtils.ReadAllText(FileManager.CurrentOptionFileName).IndexOf("AllowMultiInstance=\"true\"") > 0;


		public static bool IsDpiAwareEnabled
	    {
		    get
		    {
			    // Defaults to true when the file is missing or neither marker is found, so only an
			    // explicit false marker disables it. The true marker is tested first, so it wins
			    // if both appear.
			    if (File.Exists(FileManager.CurrentOptionFileName))
			    { 
				    var content = File.ReadAllText(FileManager.CurrentOptionFileName);

				    if (content.IndexOf("<DisableHDPIAutoScaling>true") > 0)
					    return true;
				    if (content.IndexOf("<DisableHDPIAutoScaling>false") > 0)
						return false;
				}

			    return true;
			}
	    }

		private static OptionExtension optionExtensionInternal;
        public static OptionExtension OptionExtension
        {
            get
            {
				// Created on first access, so callers never get null even before
				// DoLoadOptionExtension runs. The private setter lets the load and backup paths
				// replace it.
				if (optionExtensionInternal == null)
					optionExtensionInternal = new OptionExtension();

                return optionExtensionInternal;
            }
            private set
            {
                optionExtensionInternal = value;
            }
        }

        private static Option optionsInternal;
        public static Option Options
        {
            get
            {
                // Same lazy creation as OptionExtension. Code that reads Options before
                // DoLoadOption gets an empty default Option.
                if (optionsInternal == null)
                {
                    optionsInternal = new Option();
                }

                return optionsInternal;
            }
            private set
            {
                optionsInternal = value;
            }
        }

        public static bool OptionsLoaded { get; set; }

        /// <summary>
        /// Save the original option FileName DateTime In Order To Figure out if the file was modified between the time we shut down
        /// </summary>
        public static DateTime OriginalOptionsFileNameDateTime { get; set; }

        private static string StandardOptionsFileName
        {
            get
            {
                // Replace runs on the whole combined relative path, so any "Free" in the
                // subdirectory is removed too. For example an executable named "XFree.exe" yields
                // "X.cfg". The result is then rooted under the user's local application data
                // folder.
                var folder = FileUtils.Combine(FileManager.LocalApplicationSubDirectory, ApplicationManager.Descriptor.ExecutableName).Replace("Free", string.Empty).Replace(".exe", ".cfg");
                return FileUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folder);
            }
        }

        public static void BackupCurrentOptionFileName()
        {
            // Overwrites any existing .bak file.
            File.Copy(FileManager.CurrentOptionFileName, FileManager.CurrentOptionFileName + ".bak", true);
        }

        public static void ExecuteLocalDatabaseMigration(Option importedOptions, string sourceFileName)
        {

            // One try wraps the whole loop, so the first failing data source stops migration of
            // all later ones. The error is only logged. A null migration info means nothing to
            // migrate for that source.
            try
            {
                foreach (BaseConnectionDataSource dataSource in importedOptions.DataSourceList)
                {
                    var migrationInfo = dataSource.GetMigrationInformation();
                    migrationInfo?.Migrate();
                }
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
            }

        }

        public static void LoadDefaultOption()
        {
            // Only InvalidOperationException is caught, so other deserialization errors reach the
            // caller. If the file is missing, Options is left unchanged.
            if (File.Exists(FileManager.DefaultConfigurationFileName))
            {
                try
                {
                    Options = LoadOptionFromFile(FileManager.DefaultConfigurationFileName);
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }
        }

        public static Option LoadImportOption(string fileName = "")
        {
            // With no file name, a config-filtered open panel is shown and its callback takes the
            // first selected file. fileName is tested right after the call, so a selection counts
            // only if the callback has run by then.
            if (string.IsNullOrEmpty(fileName))
            {
                UIService.ShowOpenPanel(Daldevel.RemoteDesktopManager.FilterConsts.CFG_FILTER, false, delegate (string[] files)
                {
                    if (!ArrayUtils.IsNullOrEmpty(files))
                        fileName = files[0];
                }, true, true);
            }

            // Returns null on cancel or on a load failure. It never replaces Options; the caller
            // decides what to do with the result.
            if (string.IsNullOrEmpty(fileName))
                return null;

            Option option = null;
            try
            {
                option = LoadOptionFromFile(fileName);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                UIService.ShowErrorMessage(MsgResources.UnableToLoadOptionFile, false);
            }

            return option;
        }

        public static void LoadOptions()
        {
            // Order matters: the option and extension objects must be loaded before their values
            // are pushed into the localization, lock and proxy settings below.
            DoLoadOption();
            DoLoadOptionExtension();
            LocalizationManager.CurrentLanguage = Options.CurrentLanguage;
            if (Options.DataSources.Length > 0)
            { 
                // Only the first data source's fingerprint setting is used.
                LockManager.ProtectWithFingerprint = Options.DataSources[0].ProtectWithFingerprint;
            }
            try
            {
                // Proxy types other than Automatic and Custom leave WebRequest.DefaultWebProxy as
                // it was. Proxy failures are logged at debug level only and do not stop loading.
                switch (Options.DefaultProxy.ProxySettingType)
                {
                    case ProxySettingType.Automatic:
                        WebRequest.DefaultWebProxy = ProxyManager.GetDefaultWebProxy();
                        break;
                    case ProxySettingType.Custom:
                        WebRequest.DefaultWebProxy = ProxyManager.GetCustomWebProxy();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            if (Options.ForceShowSessionListAtStartup)
            {
                // Changes the in-memory value only; it is persisted at the next save.
                Options.ShowSessionSectionPane = true;
            }

            Daldevel.RemoteDesktopManager.Business.Connection.ConnectionConstructorType = Options.ConnectionConstructorType;
            SerializationManager.UseConnectionLoaderManager = Options.UseConnectionLoaderManager;
        }

        public static void LoadStandardOptions()
        {
            if (!File.Exists(StandardOptionsFileName))
                return;

            try
            {
                // Replaces Options with the standard edition file. The MD5 stored afterwards is
                // taken from the current option file, not from the standard file.
                Options = LoadOptionFromFile(StandardOptionsFileName);
                Options.DefaultMD5Hash = FileManager.GetFileMD5Hash(FileManager.CurrentOptionFileName);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        public static void PreLoadOptions()
        {
            // A lighter startup load: options and language only, without the extension, proxy or
            // connection settings.
            DoLoadOption();
            LocalizationManager.CurrentLanguage = Options.CurrentLanguage;
        }

        public static void SaveAllOptions()
        {
            SaveOptions();
            SaveOptionExtension();
        }

        public static void SaveOptionExtension()
        {
            // With CollapseOnClose set, the saved opened-node lists are cleared, so tree expansion
            // is not restored next time.
            if (Options.CollapseOnClose)
            {
                OptionExtension.OpenedNodeListByDataSource.Clear();
            }

            // Passed as silent, so a failed extension save never shows a message.
            DoSaveOptionsObject(FileManager.CurrentOptionExtensionFileName, FileManager.BackupOptionExtensionFileName, OptionExtension, true);
        }

        public static void SaveOptions(bool forceSave = false)
        {
            // Does nothing until the main form is ready unless forced. The calls from DoLoadOption
            // and EnsureOptionsExist therefore write nothing while MainFormReady is false.
            if (!UIService.MainFormReady && !forceSave)
                return;

            DoSaveOptionsObject(FileManager.CurrentOptionFileName, FileManager.BackupOptionFileName, Options, false);
        }

        public static void SetDataSourceToDefault(Guid datasourceID)
        {
            // Every source is rewritten. A matching ID becomes default and all others are cleared.
            // If no ID matches, none stays default.
            foreach (BaseConnectionDataSource ds in Options.DataSourceList)
            {
                if (ds.ID == datasourceID)
                {
                    ds.IsDefault = true;
                }
                else
                {
                    ds.IsDefault = false;
                }
            }
        }

        private static void DoLoadOption()
        {
            bool modificationFlag = false;

            // The directory must exist before files are copied into it and before the later save.
            if (!Directory.Exists(FileManager.CurrentOptionDirectory))
            {
                Directory.CreateDirectory(FileManager.CurrentOptionDirectory);
            }

            // Must run before the existence check, so a first launch can pick up a file copied
            // from another location.
            EnsureOptionsExist();

            if (File.Exists(FileManager.CurrentOptionFileName))
            {
                // The last-write time is captured before deserializing, so later code can tell
                // whether the file changed outside the application.
                OriginalOptionsFileNameDateTime = File.GetLastWriteTimeUtc(FileManager.CurrentOptionFileName);

                try
                {
                    Options = LoadOptionFromFile(FileManager.CurrentOptionFileName);
					MigrateOptions(Options);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    // Any load or migration error, including a malformed version string, falls
                    // back to the backup file.
                    LoadBackupOption();
                }
            }

            // Only InitializeOptions sets the flag. A save happens just when defaults were added
            // or the delete list was processed.
            if (InitializeOptions(Options))
            {
                modificationFlag = true;
            }

            if (modificationFlag)
            {
                SaveOptions();
            }
        }

        private static void DoLoadOptionExtension()
        {
            if (File.Exists(FileManager.CurrentOptionExtensionFileName))
            {
                try
                {
                    // Same pattern as the main options. The cast throws if the file holds another
                    // type, which sends control to the backup path.
                    OptionExtension = (OptionExtension)SerializationManager.LoadObjectFromFile(FileManager.CurrentOptionExtensionFileName, typeof(OptionExtension));
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    LoadBackupOptionExtension();
                }
            }

            // Runs even when no file exists, in which case the default extension's value is passed
            // on.
            ConnectionOverrideManager.ConnectionLocalOverridesSaverString = OptionExtension.ConnectionLocalOverrides;
        }

        private static void DoSaveOptionsObject(string fileName, string backupFileName, object data, bool silent)
        {
            if(data == null)
                return;

            try
            {
                // The current file is copied to the backup only when it is valid, so a corrupt
                // file never overwrites a good backup. A failed copy is logged and the save still
                // goes ahead.
                if (FileUtils.FileIsValid(fileName))
                {
                    try
                    {
                        File.Copy(fileName, backupFileName, true);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                SerializationManager.SaveObjectToFile(fileName, data);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.LogDebug(ex);
            }
            catch (IOException ex)
            {
                LogManager.LogSilentError(ex);
            }

			// This second check covers both a first write that threw and one that produced an
			// invalid file.
			if (FileUtils.FileIsValid(fileName))
			{
				return;
			}

			try
			{
				// A successful retry returns without checking validity again. If the retry throws,
				// a message is shown unless silent.
				SerializationManager.SaveObjectToFile(fileName, data);
				return;
			}
			catch (UnauthorizedAccessException e)
			{
				LogManager.LogDebug(e);
			}
			catch (IOException e)
			{
				LogManager.LogDebug(e);
			}

			if (!silent)
			{
				UIService.ShowValidationMessage(MsgResources.ErrorInSave);
			}
		}

		private static void EnsureOptionsExist()
        {
            // Runs only when the current option file is missing, as on a first launch or after the
            // option location was switched.
            if (File.Exists(FileManager.CurrentOptionFileName))
                return;

            //First Launch or Moving files
            switch (FileManager.OptionSource)
            {
                case FileManager.OptionSourceEnum.LocalApplicationSettings:
                    // Each location first tries the other location's raw file and then the root
                    // file. File.Copy without overwrite is fine because the target was just
                    // checked to be absent.
                    if (File.Exists(FileManager.LocalRoamingOptionFileNameRaw))
                    {
                        File.Copy(FileManager.LocalRoamingOptionFileNameRaw, FileManager.CurrentOptionFileName);
                    }
                    else if(File.Exists(FileManager.RootOptionFileName))
                    {
                        File.Copy(FileManager.RootOptionFileName, FileManager.CurrentOptionFileName);
                    }
                    break;
                case FileManager.OptionSourceEnum.RoamingApplicationSettings:
                    if (File.Exists(FileManager.LocalOptionFileNameRaw))
                    {
                        File.Copy(FileManager.LocalOptionFileNameRaw, FileManager.CurrentOptionFileName);
                    }
                    else if(File.Exists(FileManager.RootOptionFileName))
                    {
                        File.Copy(FileManager.RootOptionFileName, FileManager.CurrentOptionFileName);
                    }
                    break;
            }


            // A completed standard-edition migration takes precedence, so the default
            // configuration is then not applied.
            if(MigrateStandardOptions())
                return;

            // Used only if no file could be copied. The default configuration is loaded, its MD5
            // recorded, and a save attempted, which may be skipped while the main form is not
            // ready.
            if (!File.Exists(FileManager.CurrentOptionFileName) && File.Exists(FileManager.DefaultConfigurationFileName))
            {
                LoadDefaultOption();
                Options.DefaultMD5Hash = FileManager.GetFileMD5Hash(FileManager.DefaultConfigurationFileName);
                SaveOptions();
            }
        }

        private static bool InitializeOptions(Option options)
        {
			// Runs on every call, whatever the options contain.
			ApplicationToolManager.AddDefaultApplicationTools();

            bool modificationFlag = false;

            if (options.DataSourceList.Count == 0)
            {
                if (OnInitializeOptions != null)
                {
                    OnInitializeOptions(options, EventArgs.Empty);
                }
                else
                {
					options.DataSourceList.Add(new SQLiteConnectionDataSource()
                    {
                        Database = Path.Combine(FileManager.LocalApplicationDirectory, "Connections.db"),
                        Name = UIResources.gbLocalDataSource
                    });
                }

                modificationFlag = true;
            }

            if (options.DeleteOnStartUp.Count > 0)
            {
                // The list is deduplicated and cleared, and only files whose deletion throws are
                // added back to retry at the next start. File.Delete does not throw for a missing
                // file, so such entries are dropped. The flag is set whenever the list was
                // non-empty, even if every delete failed.
                string[] listDeleteOnStartUp = options.DeleteOnStartUp.Distinct().ToArray();
                options.DeleteOnStartUp.Clear();

                foreach (string fileName in listDeleteOnStartUp)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                        options.DeleteOnStartUp.Add(fileName);
                    }
                }

                modificationFlag = true;
            }

            return modificationFlag;
        }

        private static void LoadBackupOption()
        {
            try
            {
                // Loads and migrates a valid backup. If the backup is not valid or anything
                // throws, Options is reset to a new default Option.
                if (FileUtils.FileIsValid(FileManager.BackupOptionFileName))
                {
                    Options = LoadOptionFromFile(FileManager.BackupOptionFileName);
					MigrateOptions(Options);
                }
                else
                {
                    Options = new Option();
                    LogManager.LogSilentError("Backup option loaded");
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                Options = new Option();
            }
        }

        private static void LoadBackupOptionExtension()
        {
            try
            {
                // Same fallback chain as LoadBackupOption, without a migration step.
                if (FileUtils.FileIsValid(FileManager.BackupOptionExtensionFileName))
                {
                    OptionExtension = (OptionExtension)SerializationManager.LoadObjectFromFile(FileManager.BackupOptionExtensionFileName, typeof(OptionExtension));
                }
                else
                {
                    OptionExtension = new OptionExtension();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                OptionExtension = new OptionExtension();
            }
        }

        private static Option LoadOptionFromFile(string fileName)
        {
            // The cast throws InvalidCastException if the file holds another type.
            return (Option)SerializationManager.LoadObjectFromFile(fileName, typeof(Option));
        }

        private static void MigrateOptions(Option options)
        {
            if (options == null)
            {
                return;
            }

            // Version gate: a stored version at or above the running one skips migration, and an
            // empty version always migrates. Example: stored "1.2.0" with running "1.3.0" migrates
            // and is stamped "1.3.0". new Version throws on a malformed string.
            if (!string.IsNullOrEmpty(options.OptionMigrationVersion))
            {
                Version v = new Version(options.OptionMigrationVersion);

                if (v >= new Version(ApplicationManager.Version))
                    return;
            }
            
            foreach (Connection template in options.Templates)
            {
                // Every template is forced to local, non-shared.
                template.SharedTemplate = false;
                template.LocalTemplate = true;
            }

            DataSourceManager.MigrateDataSources(options.DataSourceList);

            // The token is read into a local, adjusted and assigned back. This makes the property
            // receive the changes whether SerialToken is a value or reference type.
            SerialToken loadedLocalSerial = options.LocalLicenseToken;
            if (loadedLocalSerial.Name == "TRIAL" && RegistrationManager.IsEnterpriseEdition)
            {
                loadedLocalSerial.Name = string.Empty;
            }

            if (!string.IsNullOrEmpty(loadedLocalSerial.Serial) && Daldevel.RemoteDesktopManager.Business.License.IsInvalid(loadedLocalSerial.Serial))
            {
                loadedLocalSerial.Serial = string.Empty;
            }

            options.LocalLicenseToken = loadedLocalSerial;

            options.IncludeOnlyFavoriteOnlyInFilter = false;

            // Out-of-range intervals are reset. For example, 300 becomes 1, while 120 is kept.
            if (options.BatchOpenWaitInterval > 120)
            {
                options.BatchOpenWaitInterval = 1;
            }
            options.DataSourceList.ForEach(ds =>
            {
                ds.Migrate();
            });

            // The stamp makes later loads skip this migration until the application version rises.
            options.OptionMigrationVersion = ApplicationManager.Version;
        }

        private static void MigrateStandardDataSources()
        {
            // Iterates backwards, so removing an enterprise source does not shift the next index
            // to be visited. Remaining sources are converted in place.
            for (int i = Options.DataSourceList.Count - 1; i >= 0; i--)
            {
                var ds = Options.DataSourceList[i];
                if (ds.IsEnterpriseDataSource)
                {
                    Options.DataSourceList.Remove(ds);
                    continue;
                }

                ds.MigrateStandardEdition();
            }
        }

        private static bool MigrateStandardOptions()
        {
            // Applies only to the free edition, only when the current option file is under the
            // local application directory, and only when the standard file exists. Returning true
            // makes EnsureOptionsExist skip the default configuration.
            if (!RegistrationManager.IsFreeEdition)
            {
                return false;
            }

            if (!FileManager.CurrentOptionFileName.Contains(FileManager.LocalApplicationDirectory))
            {
                return false;
            }

            if (!File.Exists(StandardOptionsFileName))
            {
                return false;
            }

            LoadStandardOptions();
            MigrateStandardDataSources();
            SaveOptions();

            return true;
        }
    }
}
