/*
 * Serves as the static access point to the program's data sources (saved connection stores): it
 * reads and changes the current one held by ConnectionManager, finds others in the configured
 * list, and passes password and sensitive-value resolution to the active source. Policy methods
 * copy settings pushed by a data source into local options, two-factor setup, licences and system
 * messages, and save the options only when something changed. Per-source state is kept in three
 * static lists: session states, PowerShell credentials and, inside the option extension, ignored
 * system messages. A counter backs the change-lock flag. A tick counter is reset whenever the data
 * source changes and passes every 31st Tick call on to the current source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Microsoft.WindowsAzure.Storage;
using PasswordManagerAccess;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {
		/// <summary>
		/// Raised only through InvokeDataSourceChanged, with the changed data source as sender.
		/// </summary>
		public static event EventHandler DataSourceChanged;
		
        /// <summary>
        /// False when no data source is current; otherwise the current source's own flag decides.
        /// </summary>
        public static bool AllowDataSourceSettingsHistory
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;
                
                return ConnectionManager.DataSource.AllowDataSourceSettingsHistory;
            }
        }
        
        /// <summary>
        /// Looks up the state for the current data source id and, on a miss, creates one and stores
        /// it, so reading this property always yields a state and may grow the list.
        /// </summary>
        public static DataSourceSessionState CurrentSessionState
        {
            get
            {
                var state = FindSessionState(ConnectionManager.DataSourceID);

                if (state == null)
                {
                    var newstate = new DataSourceSessionState(ConnectionManager.DataSourceID);
                    AddSessionState(newstate);
                    return newstate;
                }

                return state;

            }
        }
        
        public static BaseConnectionDataSource[] DataSources
        {
            get { return OptionManager.Options.DataSources; }
        }
        
        public static bool DataSourceSelectionPrompted { get; set; }
        
        /// <summary>
        /// Comes from the root connection when there is one; 0 means no root connection is loaded.
        /// </summary>
        public static int DataVersion
        {
            get
            {
                if (RootConnectionManager.HasRootConnection)
                {
                    return RootConnectionManager.RootConnection.Root.DataVersion;
                }
                return 0;
            }
        }

        public static BaseConnectionDataSource DataSource
        {
            get { return ConnectionManager.DataSource; }
            set { ConnectionManager.DataSource = value; }
        }
        
        /// <summary>
        /// Uses the stored DBID when it is set and falls back to the data source's Guid as text
        /// otherwise, so a source with an empty DBID still has a key; it is null only when no data
        /// source is current.
        /// </summary>
        public static string DBID => ConnectionManager.DataSource == null ? null : string.IsNullOrEmpty(ConnectionManager.DataSource.DBID) ? ConnectionManager.DataSource.ID.ToString() : ConnectionManager.DataSource.DBID;

        /// <summary>
        /// Backed by a counter, so nested disable/enable pairs work: setting true twice and false
        /// once leaves the count at 1 and the flag still true. Extra false sets cannot drive the
        /// count below 0.
        /// </summary>
        public static bool DisableDataSourceAndRepositoryChanging
        {
#pragma warning disable IDE0022 // Use expression body for methods
            get { return disableDataSourceAndRepositoryChanging > 0; }
#pragma warning restore IDE0022 // Use expression body for methods
            set
            {
                if (value)
                {
                    disableDataSourceAndRepositoryChanging++;
                }
                else
                {
                    disableDataSourceAndRepositoryChanging--;
                    if (disableDataSourceAndRepositoryChanging < 0)
                    {
                        disableDataSourceAndRepositoryChanging = 0;
                    }
                }

                // Runs after each change, whether the count went up, down or stayed at zero.
                SetDataSourceAndRepositoryChangingState();
            }
        }
        
        public static bool DisableDataSourceChanged { get; set; }
        
        public static bool IsAdvancedDataSource
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;

                return ConnectionManager.DataSource.IsAdvancedDataSource;
            }
        }
        
        public static bool IsDynamicDataSource
        {
            get
            {
                BaseConnectionDataSource connectionDataSource = ConnectionManager.DataSource;
                return false;
            }
        }
        
        /// <summary>
        /// Both hub checks guard on a current data source first, so they report false before any
        /// data source is chosen.
        /// </summary>
        public static bool IsHub
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;

                return DaldevelHubDataSourceManager.IsCurrentDataSource;
            }
        }
        
        public static bool IsHubPersonal
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;

                return DaldevelHubPersonalDataSourceManager.IsCurrentDataSource;
            }
        }

        public static bool IsReadOnly
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;
                else
                    return ConnectionManager.DataSource.IsReadOnly;
            }
        }

        public static bool IsReady
        {
            get
            {
                return ConnectionManager.IsReady;
            }
        }

        /// <summary>
        /// True when connected or when working in offline mode.
        /// </summary>
        public static bool IsReadyOrOffline
        {
            get
            {
                return IsReady || OfflineManager.IsOffline;
            }
        }
        
        /// <summary>
        /// Enterprise data sources whose settings ask to load credentials in sessions, and whose
        /// security is supported, always merge. For all others the local option or the policy flag
        /// decides, and either one is enough.
        /// </summary>
        public static bool MergeCredentials
        {
            get
            {
                var engine = EngineCurrencyManager.CurrentUIEngine;
                var datasource = engine.DataSource;
                if (datasource is { IsEnterpriseDataSource: true } &&
                    engine.DataSourceSettings.LoadCredentialsInSessions &&
                    datasource.Security.IsSupported)
                {
                    //Limit to enterprise, objective is to not break current usage.
                    return true;
                }
                
                return OptionManager.Options.LoadCredentialsInSessions || PolicyManager.Policy.EnableMergeCredentialListWithSessions;
            }
        }
        
        /// <summary>
        /// Same rule as MergeCredentials for session tools, except that security support is not
        /// checked here.
        /// </summary>
        public static bool MergeSessionTools
        {
            get
            {
                var engine = EngineCurrencyManager.CurrentUIEngine;
                var datasource = engine.DataSource;
                if (datasource is { IsEnterpriseDataSource: true } &&
                    engine.DataSourceSettings.LoadSessionToolInSessions)
                {
                    //Limit to enterprise, objective is to not break current usage.
                    return true;
                }

                return OptionManager.Options.LoadSessionToolInSessions || PolicyManager.Policy.EnableMergeSessionToolListWithSessions;
            }
        }

        public static bool StayDisconnected { get; set; }
        
        /// <summary>
        /// Needs a current data source, because it is dereferenced without a null check. With
        /// supported security and a custom security context, the user settings of that context win
        /// over the data source's own.
        /// </summary>
        public static DataSourceUserSettings UserSettings
        {
            get
            {
                if (ConnectionManager.DataSource.Security.IsSupported)
                {

                    if (SecurityManager.CustomSecurity == null)
                        return ConnectionManager.DataSource.UserSettings;
                    else
                        return SecurityManager.CustomSecurity.UserSettings;
                }
                else
                {
                    return ConnectionManager.DataSource.UserSettings;
                }
            }
        }
        
        /// <summary>
        /// Null credentials are ignored. Duplicates are not checked here, and
        /// FindPowerShellCredentials returns the first match for an id.
        /// </summary>
        public static void AddPowerShellCredentials(DataSourcePowerShellCredentials credentials)
        {
            if (credentials == null)
            {
                return;
            }
            
            powerShellCredentials.Add(credentials);
        }
        
        /// <summary>
        /// Keeps one state per data source id. A state whose id already exists is copied onto the
        /// stored object instead of being added, so references others hold to the old object stay
        /// valid.
        /// </summary>
        public static void AddSessionState(DataSourceSessionState state)
        {
            if(state == null)
                return;
            var old = FindSessionState(state.DataSourceId);

            if (old == null)
                states.Add(state);
            else
                MapObjectUtils.Map(state, old);
        }

        /// <summary>
        /// Applies settings pushed by the data source to local options and security. It returns
        /// true when there is nothing to apply or all checks pass, and false when two-factor is
        /// required but not configured or the user cancels the authenticator setup.
        /// </summary>
        public static bool ApplyPolicies(DataSourceSettings dataSourceSettings)
        {
            bool cancelled = false;
            try
            {
                if (dataSourceSettings == null || ConnectionManager.DataSource == null)
                {
                    return true;
                }

                // Merges add-ons as a union, so duplicates collapse. If the local add-on list is
                // null, the ?. keeps it null and the pushed add-ons are not stored.
                if (dataSourceSettings.InstalledAddOns != null && dataSourceSettings.InstalledAddOns.Any())
                {
                    OptionManager.Options.InstalledAddOns = OptionManager.Options.InstalledAddOns?.Union(dataSourceSettings.InstalledAddOns).ToArray();
                }

                if (!string.IsNullOrEmpty(dataSourceSettings.DBID))
                {
                    ConnectionManager.DataSource.DBID = dataSourceSettings.DBID;
                }

                if (dataSourceSettings.DisableDataSourcePassword)
                {
                    ConnectionManager.DataSource.DisableDataSourcePassword();
                }

                if (dataSourceSettings.ForceApplicationPasswordWindows && !LockManager.CanLockWithApplicationPassword)
                {
                    LockManager.SaveApplicationLogon("[INTEGRATED]", 1000);
                }

                if (dataSourceSettings.HideRegistration)
                {
                    OptionManager.Options.UseDefaultRegistration = false;
                }

                if (PolicyManager.Policy.DisableOpenWithParameters)
                {
                    OptionManager.Options.AllowSpecialOpenInDashboard = false;
                    OptionManager.Options.AllowSwitchDisplayOpenInDashboard = false;
                }

                // Returns false without setting cancelled, so the cleanup in finally does not run
                // for this case.
                if (!ConnectionManager.DataSource.Security.IsTwoFactorServerSideSupported &&
                    dataSourceSettings.ForceDataSourceTwoFactor &&
                    !ConnectionManager.DataSource.HasTwoFactorConfigured)
                {
                    UIService.ShowErrorMessage(MsgResources.NeedConfigureTwoFactorForDataSource, false);
                    return false;
                }

                // Requires a local authenticator key. Declining the prompt or the setup dialog
                // marks the run as cancelled.
                if (dataSourceSettings.ForceApplicationGoogleAuthentification && string.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey))
                {
                    if (UIService.ShowQuestionMessage(MsgResources.YouNeedToHaveAGoogleAuthenticatorAccountToLogonDoYouWantToConfigureIt, UIResources.butConfigure, UIResources.butCancel) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        cancelled = true;
                        return false;
                    }

                    var twoFactorInfo = new TwoFactorInfo();
                    if (!UIService.ConfigureGoogleAuthenticator(twoFactorInfo, false))
                    {
                        cancelled = true;
                        return false;
                    }

                    LockService.GoogleAuthenticatorKey = twoFactorInfo.Key;
                }
            }
            finally
            {
                // Runs only on a user cancel: it clears cached security and offline data for
                // advanced sources that clear offline data on load, then refreshes the main form's
                // data source views.
                if (cancelled)
                {
                    if (ConnectionManager.DataSource.IsAdvancedDataSource && ConnectionManager.DataSource.Offline.ClearOfflineOnLoad)
                    {
                        SecurityManager.ResetUserSecurityContextAndCaches();
                        OfflineManager.Reset(ConnectionManager.DataSource);
                    }

                    if (UIService.FrmMain != null)
                    {
                        UIService.FrmMain.RefreshDataSources();
                        UIService.FrmMain.RefreshSelectedDataSource();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Allowed by default when the source or its engine settings are missing; only an explicit
        /// DisableDataSourcePassword blocks it.
        /// </summary>
        public static bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            var engine = dataSource?.Engine;
            if (engine?.DataSourceSettings == null)
            {
                return true;
            }

            return !engine.DataSourceSettings.DisableDataSourcePassword;
        }

        /// <summary>
        /// Gives the new settings no security provider and a fresh uppercase DBID.
        /// </summary>
        public static DataSourceSettings CreateNewDataSourceSettings()
        {
            var settings = new DataSourceSettings();
            InitializeDataSourceSettings(settings);
            return settings;
        }

        /// <summary>
        /// Compares against the Guid's default text form exactly, which is case-sensitive. An
        /// uppercase id string will not match here, but it will in FindDataSourceByDataSourceID.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(string id)
        {
            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }
            
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (ds.ID.ToString() == id)
                {
                    return ds;
                }
            }
                
            return null;
        }

        public static BaseConnectionDataSource FindDataSource(Guid id)
        {
            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }
            
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (ds.ID == id)
                {
                    return ds;
                }
            }
                
            return null;
        }
        
        /// <summary>
        /// Case-insensitive id match. Unlike the other finders it does not check for an empty
        /// DataSources list.
        /// </summary>
        public static BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            if (string.IsNullOrEmpty(dataSourceID))
            {
                return null;
            }
                
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (string.Equals(ds.ID.ToString(), dataSourceID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ds;
                }
            }
                
            return null;
        }
        
        /// <summary>
        /// Each source is tested on its DBID first and then on its Guid text, both ignoring case,
        /// so a value may be either a DBID or an id. The first source in list order that matches
        /// either way wins.
        /// </summary>
        public static BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            if (string.IsNullOrEmpty(dbid))
            {
                return null;
            }
                
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (string.Equals(ds.DBID, dbid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ds;
                }
                
                if (string.Equals(ds.ID.ToString(), dbid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ds;
                }
            }
                
            return null;
        }
        
        /// <summary>
        /// Falls back to returning the input unchanged when no source matches, so callers always
        /// get a string back for a non-empty input.
        /// </summary>
        public static string FindDataSourceIDByDBID(string dbid)
        {
            var ds = FindDataSourceByDBID(dbid);
            if (ds == null)
            {
                return dbid;
            }
            
            return ds.ID.ToString();
        }

        public static DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return powerShellCredentials.Find((credentials) => { return credentials.DataSourceId == dataSourceId; });
        }
        
        /// <summary>
        /// Prefers the private data source while it is current, which is why all the Resolve*
        /// wrappers below go through this method.
        /// </summary>
        public static BaseConnectionDataSource GetCurrentDataSource()
        {
            return PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.PrivateDataSource : ConnectionManager.DataSource;
        }
        
        /// <summary>
        /// The first source marked IsDefault wins. Without one, the first in the list is used, so
        /// the result is null only when the list is empty.
        /// </summary>
        public static BaseConnectionDataSource GetDefaultDataSource()
        {
            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }
            
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (ds.IsDefault)
                {
                    return ds;
                }
            }
                
            return DataSources[0];
        }
        
        /// <summary>
        /// False for a null source or a null upgrader.
        /// </summary>
        public static bool IsDatabaseUpgradeRequired(BaseConnectionDataSource dataSource)
        {
            return dataSource?.Upgrader?.IsUpgradeRequired == true;
        }
        
        
        /// <summary>
        /// Sources that cannot be pinged count as online; only a failed ping on a pingable source
        /// returns false. The call is timed by the profiling stopwatch.
        /// </summary>
        public static bool IsDataSourceOnline(BaseConnectionDataSource dataSource)
        {
            using (DebugStopwatchManager.Create("IsDataSourceOnline", true, ProfilerLevel.Normal))
            {
                if (dataSource.SupportPingOnline && !dataSource.PingOnline())
                {
                    return false;
                }
                
                return true;
            }
        }

        /// <summary>
        /// Non-hub sources count as supporting every version. For hub sources the private type is
        /// tried before the shared one, and a hub source of neither type returns false.
        /// </summary>
        public static bool IsSupportedInHubSince(string version)
        {
            if (!IsHub)
            {
                return true;
            }
            
            var datasource = GetCurrentDataSource();
            
            var privateDataSource = datasource as HubPrivateConnectionDataSource;
            if (privateDataSource != null)
            {
                return privateDataSource.IsSupportedSince(version);
            }
            
            var sharedDataSource = datasource as HubConnectionDataSource;
            if (sharedDataSource != null)
            {
                return sharedDataSource.IsSupportedSince(version);
            }
            
            return false;
        }
        
        public static bool IsWebUISupported(SecurityManagementOpenMode mode)
        {
            if (ConnectionManager.DataSource == null)
                return false;

            return ConnectionManager.DataSource.Security.IsWebUISupported(mode);
        }
        
        /// <summary>
        /// Id duplicates are fixed first so that the per-source steps see unique ids. After that,
        /// each source gets the migration step for its type.
        /// </summary>
        public static void MigrateDataSources(SortableBindingList<BaseConnectionDataSource> dataSources)
        {
            if (dataSources == null ||
                dataSources.Count == 0)
            {
                return;
            }

            FixupDataSourceId(dataSources);
            
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (BaseConnectionDataSource dataSource in dataSources)
            {
                // A legacy online-backup name still set to the default backup type is switched to
                // the online backup descriptor's type.
                if (!string.IsNullOrEmpty(dataSource.OnlineBackupDataSourceName) && dataSource.BackupConnectionType == BackupConnectionType.Default)
                {
                    dataSource.BackupConnectionType = BackupManager.OnlineBackupDescriptor.BackupConnectionType;
                }

                if (dataSource is RDMSConnectionDataSource dataSourceRDMS)
                {
                    // We dont save RDMSConnectionDataSource.Password anymore, prompt at connection just like DaldevelOnlineDriveConnectionDataSource
                    if (dataSourceRDMS.PromptForPassword)
                    {
                        dataSourceRDMS.Password = string.Empty;
                    }

                    if (dataSourceRDMS.PromptForUserName)
                    {
                        dataSourceRDMS.UserName = string.Empty;
                    }
                }
                else if (dataSource is RDMOConnectionDataSource rdmo)
                {
					// File-based private vaults with no vault file name inherit the connection's
					// file name, or an empty string when that is null.
					if (rdmo.PrivateVaultConnectionType == PrivateVaultConnectionType.File)
					{
						if (string.IsNullOrEmpty(rdmo.PrivateVaultFileName))
							rdmo.PrivateVaultFileName = StringUtils.NullToEmpty(rdmo.FileName);
					}
                }
                else
                {
                    if (!(dataSource is DaldevelOnlineDriveConnectionDataSource))
                    {
                        MigrateDataSourcePlatformSpecific(dataSource);
                    }
                }
            }
        }
        
        /// <summary>
        /// Settings can only turn auto-update checks and stack traces off, never back on. The
        /// options are saved only if a value actually changed.
        /// </summary>
        public static void ProcesDataSourceSettingsPolicies(ConnectionEngine engine)
        {
            bool needsOptionSaved = false;
            
            //We disable the software update check for the enterprise playformance.
            if (engine.DataSourceSettings.DisableAutoUpdate && OptionManager.Options.CheckForUpdateAtStartup)
            {
                OptionManager.Options.CheckForUpdateAtStartup = false;
                OptionManager.Options.DisableAutoUpdate = true;
                needsOptionSaved = true;
            }

            if (engine.DataSourceSettings.DisableStackTrace && !OptionManager.Options.DisableStackTrace)
            {
                OptionManager.Options.DisableStackTrace = true;
                needsOptionSaved = true;
            }
            
            if (needsOptionSaved)
            {
                OptionManager.SaveOptions();
            }
        }

        /// <summary>
        /// Returns the serial only when a licence was added: no settings, an empty serial, an
        /// expired serial or one already in the licence list all yield null.
        /// </summary>
        public static string ProcessDataSourceSettingSerial()
        {
            DataSourceSettings newSettings = EngineCurrencyManager.DataSourceEngine?.DataSourceSettings;
            if (newSettings == null)
            {
                return null;
            }
            
            var newLicense = newSettings.Serial;
            if (string.IsNullOrEmpty(newLicense))
            {
                return null;
            }

            if (RegistrationManager.IsExpired(newLicense))
            {
                return null;
            }
            
            if (newSettings.Licenses.Any(l => l.Serial == newLicense))
            {
                return null;
            }
            
            var license = new DataSourceLicense(newLicense);
            SecurityManager.SaveLicense(license);
            LogManager.LogLicenseAdded(license);
            return newLicense;
        }
        
        /// <summary>
        /// Shows the data source's system message at most once per change of text. An empty message
        /// clears any stored "don't show again" mark, so a later message will show again.
        /// </summary>
        public static void ProcessDataSourceSystemMessage(ConnectionEngine engine)
        {
            DataSourceSettings settings = engine?.DataSourceSettings;
            if (settings == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(engine.DataSourceSettings.SystemMessage))
            {
                RemoveIgnoreSystemMessage(engine);
                return;
            }
			
            // The message is skipped when it equals the last one recorded on the data source.
            if (engine.DataSource.LastSystemMessage == engine.DataSourceSettings.SystemMessage)
	            return; //set in remote session.
            
            if (PowerShellManager.IsPowerShell)
                return;//showing the message in powershell mode might crash the user system.

            // Only a hash of the message is stored. A new text produces a different hash and shows
            // again even if the user hid the earlier one.
            var messageHash = UnsafeEncryptionUtils.CreateSHAHash(settings.SystemMessage);
            
            var info = FindIgnoredSystemMessageInfo(settings, settings.DBID, true);

            if (info != null && info.Message == messageHash)
            {
                return;
            }
            
            // The dialog runs through ThreadManager.Invoke. When the user picks "don't show
            // again", an ignore entry is created or reused and the option extension is saved.
            ThreadManager.Invoke(() =>
            {
                if (ShowSystemMessage(settings.SystemMessage))
                {
                    info = FindIgnoredSystemMessageInfo(settings, settings.DBID, false);
                    info.Message = messageHash;

                    OptionManager.SaveOptionExtension();
                }
            });
            
            // Records the text on the data source so that a repeat of the same message is skipped
            // by the check above.
            engine.DataSource.LastSystemMessage = engine.DataSourceSettings.SystemMessage ?? string.Empty;
        }

        public static void RemovePowerShellCredentials(string dataSourceId)
        {
            DataSourcePowerShellCredentials credentials = FindPowerShellCredentials(dataSourceId);
            if (credentials == null)
            {
                return;
            }
            
            powerShellCredentials.Remove(credentials);
        }
        
        /// <summary>
        /// Uses FindSessionState, so the id must not be null.
        /// </summary>
        public static void RemoveSessionState(string dataSourceId)
        {
            var state = FindSessionState(dataSourceId);
            if(state == null)
                return;
            
            states.Remove(state); 
        }
        
        public static string ResolvePassword(string value)
        {
            return GetCurrentDataSource().ResolvePassword(value);
        }
        
        public static void ResolvePasswords(Connection connection)
        {
            GetCurrentDataSource().ResolvePasswords(connection);
        }
        
        public static void ResolvePasswords(Connection connection, AttachmentItem attachment)
        {
            GetCurrentDataSource().ResolvePasswords(connection, attachment);
        }
        
        public static string ResolveSensitive(string sensitiveValue)
        {
            return GetCurrentDataSource().ResolveSensitive(sensitiveValue);
        }
        
        public static string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            return GetCurrentDataSource().ResolveSensitiveOrPassword(connection, passwordHistory);
        }
        
        public static string ResolveSensitiveOrPassword(string value)
        {
            return GetCurrentDataSource().ResolveSensitiveOrPassword(value);
        }
        
        public static string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return GetCurrentDataSource().ResolveSensitiveOrPassword(connection, value);
        }
        
        public static void ResolveSensitives(Connection connection)
        {
            GetCurrentDataSource().ResolveSensitives(connection);
        }
        
        /// <summary>
        /// Refreshes the connection manager's settings after saving so that the new values take
        /// effect.
        /// </summary>
        public static void SaveDataSourceSettings(BaseConnectionDataSource dataSource, DataSourceSettings newDataSourceSettings)
        {
            dataSource.SaveDataSourceSettings(newDataSourceSettings);
            ConnectionManager.RefreshDataSourceSettings();
        }
        
        /// <summary>
        /// With a custom security context, the user settings are serialised to XML, saved through
        /// the data source's security and written to the offline store. Without one, they live in
        /// the options, which are saved instead.
        /// </summary>
        public static void SaveUserSettings()
        {
            if (ConnectionManager.DataSource.Security.IsSupported && SecurityManager.CustomSecurity != null)
            {
                SecurityManager.CustomSecurity.UserSettingsValue = SecurityManager.CustomSecurity.UserSettings.ToXml();
                ConnectionManager.DataSource.Security.SaveUserSettings();
                OfflineManager.Save(ConnectionManager.DataSource);
            }
            else
            {
                OptionManager.SaveOptions(true);
            }
        }

        /// <summary>
        /// Changes the current source only when the user picks one, then refreshes the main form's
        /// list.
        /// </summary>
        public static void SelectDataSource()
        {
            var dataSource = UIService.SelectDataSource();
            if (dataSource != null)
            {
                ConnectionManager.DataSource = dataSource;
                UIService.FrmMain.RefreshDataSources();
            }
        }
        
        /// <summary>
        /// Returns false and leaves the current source unchanged when no source has the id.
        /// </summary>
        public static bool SelectDataSource(Guid dataSourceID)
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (BaseConnectionDataSource ds in DataSources)
            {
                if (ds.ID == dataSourceID)
                {
                    ConnectionManager.DataSource = ds;
                    return true;
                }
            }
                
            return false;
        }
        
        /// <summary>
        /// A null argument means the current data source. Private-vault sources and sources that
        /// need no upgrade report success without upgrading.
        /// </summary>
        public static bool UpgradeDatabase(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                dataSource = ConnectionManager.DataSource;
            }
            
            if (dataSource.PrivateVaultMode)
            {
                return true;
            }

            if (!IsDatabaseUpgradeRequired(dataSource))
            {
                return true;
            }

            return dataSource.Upgrader.Upgrade(false);
        }

        /// <summary>
        /// Data sources are free in XPE, but this prevent adding whatever you want.
        /// Engerprise data source are allowed on XPE but expired.
        /// </summary>
        private static bool CanAddEnterpriseDataSource(BaseConnectionDataSource connectionDataSource)
        {
            if (RegistrationManager.IsEnterpriseEdition)
                return true;
            return !connectionDataSource.IsEnterpriseDataSource && connectionDataSource.DataSourceType != DataSourceType.Undefined;
        }
        
        /// <summary>
        /// Returns the ignore entry whose DBID equals both the settings' DBID and the given dbID.
        /// With allowEmpty false, a miss creates a new entry for dbID, adds it to the option
        /// extension and returns it; the caller must save the extension.
        /// </summary>
        private static IgnoredSystemMessageInfo FindIgnoredSystemMessageInfo(DataSourceSettings dataSourceSettings, string dbID, bool allowEmpty)
        {
            foreach (var info in OptionManager.OptionExtension.IgnoredSystemMessageList)
            {
                if (info.DBID != dataSourceSettings.DBID)
                {
                    continue;
                }
                
                if (info.DBID == dbID)
                {
                    return info;
                }
            }

            if (allowEmpty)
            {
                return null;
            }

            var createInfo = new IgnoredSystemMessageInfo(dbID);
            
            OptionManager.OptionExtension.IgnoredSystemMessageList.Add(createInfo);
            
            return createInfo;
        }
        
        /// <summary>
        /// The lookup id is uppercased before the exact comparison, so stored states match only if
        /// their ids are uppercase. A null id throws.
        /// </summary>
        private static DataSourceSessionState FindSessionState(string dataSourceId)
        {
            dataSourceId = dataSourceId.ToUpperInvariant();
            return states.Find(state => state.DataSourceId == dataSourceId);
        }
        
        //Currently we must fix this problem with the online ds : XPE-769
        private static void FixupDataSourceId(SortableBindingList<BaseConnectionDataSource> dataSources)
        {
            List<string> existingIdList = new List<string>();
            bool duplicateDetected = false;
            
            foreach (BaseConnectionDataSource dataSource in dataSources)
            {
                var ds = dataSource;
                // Stops at the first repeat; this loop only detects duplicates.
                if (existingIdList.Exists(s => s == ds.ID.ToString()))
                {
                    duplicateDetected = true;
                    break;
                }
                existingIdList.Add(ds.ID.ToString());
            }

            if (duplicateDetected)
            {
                LogManager.LogInfo("Data source guid duplicate, modifying the id");
                foreach (BaseConnectionDataSource dataSource in dataSources)
                {
                    dataSource.ID = Guid.NewGuid();
                }
            }
        }
        
        private static void InitializeDataSourceSettings(DataSourceSettings settings)
        {
            if (settings == null)
                return;

            var securityProviderName = NoSecurityProvider.ProviderName;
            settings.SecurityProviderName = securityProviderName;
            // New DBIDs are uppercase Guid text, which keeps them in line with the uppercased ids
            // used for session state lookups.
            settings.DBID = Guid.NewGuid().ToString().ToUpperInvariant();
        }
        
        /// <summary>
        /// Drops the ignore entry for the engine's DBID so that the next non-empty message is
        /// shown.
        /// </summary>
        private static void RemoveIgnoreSystemMessage(ConnectionEngine engine)
        {
            if (engine?.DataSourceSettings == null)
            {
                return;
            }

            var info = FindIgnoredSystemMessageInfo(engine.DataSourceSettings, engine.DataSourceSettings.DBID, true);
            if (info == null)
            {
                return;
            }

            OptionManager.OptionExtension.IgnoredSystemMessageList.Remove(info);
        }

        private static bool MigrateDataSourcePlatformSpecific(BaseConnectionDataSource dataSource)
        {
            return false;
        }
            
        private static void SetDataSourceAndRepositoryChangingState()
        {
        }
        
        /// <summary>
        /// The return value is the user's "don't show again" choice, not whether the message was
        /// shown.
        /// </summary>
        private static bool ShowSystemMessage(string systemMessage)
        {
            var result = UIService.ShowSystemMessage(systemMessage);
            return result.DontShowMessageAgain;
        }
	    
		/// <summary>
		/// Resets the tick counter, so the next data source tick comes 31 Tick calls after the
		/// change.
		/// </summary>
		public static void InvokeDataSourceChanged(BaseConnectionDataSource datasourceChanged, EventArgs e)
		{
			DataSourceChanged?.Invoke(datasourceChanged, e);
			tickCount = 0;
		}

        /// <summary>
        /// Nesting count for DisableDataSourceAndRepositoryChanging; it is kept at zero or above.
        /// </summary>
        private static int disableDataSourceAndRepositoryChanging;
        private static readonly List<DataSourcePowerShellCredentials> powerShellCredentials = new List<DataSourcePowerShellCredentials>();
        /// <summary>
        /// One state per data source id, kept unique by AddSessionState.
        /// </summary>
        private static readonly List<DataSourceSessionState> states = new List<DataSourceSessionState>();
		
		/// <summary>
		/// Counts Tick calls since the last pass-through or data source change.
		/// </summary>
		private static int tickCount;
		/// <summary>
		/// Passes a tick to the current data source on every 31st call: calls 1 to 30 raise the
		/// count to 30, and call 31 makes it 31, which exceeds 30, resets it and ticks the source
		/// if one is current.
		/// </summary>
		public static void Tick()
		{
			tickCount++;
			if (tickCount > 30)
			{
				tickCount = 0;
				ConnectionManager.DataSource?.Tick();
			}
		}
    }
}
