/*
 * Coordinates offline mode for connection data sources: it decides whether a data source may work
 * offline, keeps one offline engine per data source and repository, and moves data between the
 * live data source and its offline file. Merge calls queue connection copies, and a low-priority
 * worker started in the static constructor groups them per data source and writes them in batches
 * once the queue is briefly idle. Going offline runs security, offline password and two-factor
 * checks. Going online collects public and private vault edits, lets the user accept or reject
 * them, and replays them online.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All state is static and lives for the process. The merge queue, the engine map and the
    /// known-mode cache are shared across threads, so members that touch either dictionary take its
    /// matching lock first.
    /// </summary>
    public static class OfflineManager
    {
        #region Delegates

        /// <summary>
        /// Signature of the Saving event. DoSave raises it on a thread-pool thread inside the
        /// engine's batch, so handlers do not run on the UI thread by way of this class.
        /// </summary>
        public delegate void OfflineSaveEventHandler(BaseConnectionDataSource dataSource);

        #endregion

        #region Constructors

        /// <summary>
        /// Field initializers run before this body, so the queue already exists when it is handed
        /// to MergeThread. AllowOfflineCheck starts true, which makes AllowOffline recompute the
        /// mode for the current data source instead of trusting the cached value.
        /// </summary>
        static OfflineManager()
        {
            AllowOfflineCheck = true;
            // The worker keeps a pool thread for as long as the queue runs. MergeThread restarts
            // ProcessQueue after any exception, so one failing merge does not end background
            // saving.
            System.Threading.ThreadPool.QueueUserWorkItem(MergeThread, queue);
            // The merge worker ends with the program, instead of waiting for the queue forever.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => queue.Stop();
            AppDomain.CurrentDomain.DomainUnload += (sender, args) => queue.Stop();
        }

        #endregion

        #region Properties

        public static bool AllowExport => false;

        /// <summary>
        /// When false, AllowOffline answers from the last known mode whenever one is recorded. The
        /// OfflineMode property then also skips the data source settings mask and the custom
        /// security mask.
        /// </summary>
        public static bool AllowOfflineCheck { get; set; }

        /// <summary>
        /// Requires a current data source and every Edit bit in its computed offline mode.
        /// SyncOfflineChanges uses this to decide whether offline edits can be replayed at all.
        /// </summary>
        public static bool AllowOfflineEdit => ConnectionService.DataSource != null && AllowOffline(OfflineMode.Edit);

        /// <summary>
        /// Null when no data source is current; many members below return early on that null.
        /// </summary>
        public static BaseOfflineEngine CurrentOfflineEngine => ConnectionService.DataSource?.OfflineEngine;

        /// <summary>
        /// Indicate that we are switching to offline mode
        /// </summary>
        public static bool IsGoingOffline { get; private set; }

        /// <summary>
        /// Because OfflineEngineType maps None to OpenMcdf, this is false only for Binary or any
        /// engine type not listed here.
        /// </summary>
        public static bool IsManageCacheSupported
        {
            get
            {
                OfflineEngineType engine = OfflineEngineType;

                return engine == OfflineEngineType.OpenMcdf ||
                       engine == OfflineEngineType.Sqlite;
            }
        }

        /// <summary>
        /// Indicate the current state of the data source
        /// </summary>
        public static bool IsOffline => ConnectionService.DataSource != null && ConnectionService.DataSource.IsOffline;

        /// <summary>
        /// True while online. While offline it needs every Edit bit in the current mode.
        /// </summary>
        public static bool IsOnlineOrWritableOffline => IsOffline == false || AllowOffline(OfflineMode.Edit);

        /// <summary>
        /// This method return true if the current datasource read / write is supported
        /// </summary>
        public static bool IsSupported => ConnectionService.DataSource != null && OfflineModeAvailable(ConnectionService.DataSource, true);

        /// <summary>
        /// Set only by SyncOfflineChanges for the span of a sync. While it is true, nested
        /// SyncOfflineChanges calls return at once and InternalHasOfflineChanges reports false.
        /// </summary>
        public static bool IsSyncingChanges { get; private set; }

        /// <summary>
        /// An unset option (None) falls back to OpenMcdf, so callers never get None from here.
        /// </summary>
        public static OfflineEngineType OfflineEngineType => OptionService.Options.OfflineEngineType == OfflineEngineType.None
            ? OfflineEngineType.OpenMcdf
            : OptionService.Options.OfflineEngineType;

        /// <summary>
        /// Computes the allowed mode for the current data source as a bitwise intersection, so each
        /// source of rules can only remove bits. Without a current data source the result is None.
        /// </summary>
        public static OfflineMode OfflineMode
        {
            get
            {
                if (ConnectionService.DataSource == null)
                    return OfflineMode.None;

                var ds = ConnectionService.DataSource;

                // The first mask combines the policy, the data source's own mode and whether the
                // data source supports offline at all. A data source without support contributes
                // None, which clears every bit.
                OfflineMode start = PolicyManager.Policy.OfflineMode & ds.OfflineMode & (ds.SupportOfflineMode
                                        ? OfflineMode.Edit
                                        : OfflineMode.None);

                // Before the data source is ready, its repository and settings are not consulted,
                // and this partial intersection is returned.
                if (!ds.IsReady)
                    return start;

                // A repository that forbids offline clears every bit, and a missing repository
                // counts as allowed. With AllowOfflineCheck off, the data source settings mask is
                // replaced by Edit.
                OfflineMode mode1 = start & (ds.Repository?.IsAllowedOffline ?? true ? OfflineMode.Edit : OfflineMode.None) &
                                     (AllowOfflineCheck ? EngineCurrencyManager.DataSourceEngine.DataSourceSettings.OfflineMode : OfflineMode.Edit);

                // Custom security contributes its mask only when checks are on and the data source
                // supports security; otherwise the mask is Edit.
                return mode1 & (AllowOfflineCheck && ds.IsSecuritySupported ? SecurityManager.CustomSecurity.OfflineMode : OfflineMode.Edit);
            }
        }

        /// <summary>
        /// Returns the stored value only under password security. ChangeOfflineSecurity stores a
        /// hash in OfflinePassword, not the clear text.
        /// </summary>
        public static SecureString Password
        {
            get
            {
                return OptionService.Options.OfflineSecurity != OfflineSecurity.Password
                    ? StringUtils.EmptySecureString
                    : OptionService.Options.OfflinePassword;
            }
        }

        public static string PrivateConnectionCacheID => CurrentOfflineEngine?.PrivateConnectionCacheID;

        public static string PrivateConnections => CurrentOfflineEngine?.PrivateConnections;

        #endregion

        #region Events

        public static event OfflineSaveEventHandler Saving;

        #endregion

        /// <summary>
        /// One queued merge: the connections to write and the data source whose offline engine
        /// receives them. ProcessQueue groups these by data source ID before SyncToOfflineFile
        /// writes them.
        /// </summary>
        private class OfflineActionSync
        {
            #region Properties

            public Connection[] Connections { get; set; }
            public BaseConnectionDataSource DataSource { get; set; }

            #endregion
        }

        /// <summary>
        /// Engine cache for InternalGetOfflineEngine, keyed by data source ID plus either the
        /// lower-cased repository ID or a meta suffix. No member of this class removes entries, so
        /// an existing engine is rebound to a new data source instance instead of being recreated.
        /// </summary>
        private static readonly Dictionary<string, BaseOfflineEngine> engineMappings = new Dictionary<string, BaseOfflineEngine>();

        private static readonly object engineMappingsLock = new object();

        /// <summary>
        /// We are keeping a memory of the last known offline mode to improve speed. (Checking in the database each time is too slow)
        /// </summary>
        private static readonly Dictionary<BaseConnectionDataSource, OfflineMode> lastGoodKnownOfflineMode = new Dictionary<BaseConnectionDataSource, OfflineMode>();

        /// <summary>
        /// Guards lastGoodKnownOfflineMode. AllowOffline can reach it from DoSave's pool thread as
        /// well as from the threads of other callers.
        /// </summary>
        private static readonly object lastGoodKnownOfflineModeLock = new object();

        /// <summary>
        /// Starts at 1 and grows by one per SaveOfflineData call. It is formatted into the file
        /// name, so two events saved within the same second get distinct names.
        /// </summary>
        private static int offlineOperationCounter = 1;

        /// <summary>
        /// Indicate that the Security Info is currently loading
        /// </summary>
        private static bool isLoadingSecurity;

        /// <summary>
        /// Holds OfflineActionSync items from the Merge methods. MergeThread drains it in the
        /// background, and Close drains it once more with quitOnEmpty.
        /// </summary>
        private static readonly BlockingQueue<OfflineActionSync> queue = new BlockingQueue<OfflineActionSync>();

        /// <summary>
        /// Checks the current data source and asks for all mode bits by default, so the Log methods
        /// write offline data only when the full mode is allowed.
        /// </summary>
        public static bool AllowOffline(OfflineMode mode = OfflineMode.All)
        {
            return AllowOffline(ConnectionService.DataSource, mode, true);
        }

        public static bool AllowOffline(ConnectionEngine engine, OfflineMode mode = OfflineMode.Cache, bool acceptUnknownLastKnownOfflineMode = true)
        {
            return AllowOffline(engine?.DataSource, mode, acceptUnknownLastKnownOfflineMode);
        }

        /// <summary>
        /// Answers whether every bit of mode is allowed for the data source. The known mode comes
        /// from the in-memory cache when an entry exists, otherwise from the persisted
        /// LastKnownOfflineMode. Only the current data source has its mode recomputed; others are
        /// answered from the known mode, and only an Unknown mode falls through to the data
        /// source's own AllowOffline.
        /// </summary>
        public static bool AllowOffline(BaseConnectionDataSource dataSource, OfflineMode mode = OfflineMode.Cache, bool acceptUnknownLastKnownOfflineMode = true)
        {
            if (dataSource == null)
                return false;

            OfflineMode knownMode = dataSource.LastKnownOfflineMode;

            lock (lastGoodKnownOfflineModeLock)
            {
                if (lastGoodKnownOfflineMode.ContainsKey(dataSource))
                    knownMode = lastGoodKnownOfflineMode[dataSource];
            }

            // With checks off, any recorded mode is trusted, even for the current data source,
            // which skips the work in the OfflineMode property.
            if (!AllowOfflineCheck && knownMode != OfflineMode.Unknown)
                return (knownMode & mode) == mode;

            if (dataSource == ConnectionService.DataSource)
            {
                // Recomputes the mode from policy, settings and security through the OfflineMode
                // property.
                knownMode = OfflineMode;

                if (AllowOfflineCheck && dataSource.IsReady)
                {
                    lock (lastGoodKnownOfflineModeLock)
                    {
                        // SaveOptions runs only when the recorded mode actually changes, so
                        // repeated calls that give the same result do not save the options again.
                        lastGoodKnownOfflineMode.AddOrUpdate(dataSource, knownMode);

                        if (dataSource.LastKnownOfflineMode != knownMode)
                        {
                            dataSource.LastKnownOfflineMode = knownMode;
                            OptionService.SaveOptions();
                        }
                    }

                    // A recomputed mode of None means offline is not allowed, so the data source's
                    // offline file is cleared through its engine.
                    if (knownMode == OfflineMode.None)
                        dataSource.OfflineEngine.ClearOfflineFile(false);
                }

                // The test passes only if (knownMode & mode) == mode, so a known mode that lacks
                // any requested bit fails even when it holds others.
                return (knownMode & mode) == mode;
            }

            if (knownMode != OfflineMode.Unknown)
                return (knownMode & mode) == mode;

            // Unknown known mode: the data source decides, and when the caller accepts unknown
            // modes, an Unknown persisted mode also passes.
            if (acceptUnknownLastKnownOfflineMode)
                return dataSource.AllowOffline(mode) && (dataSource.LastKnownOfflineMode == OfflineMode.Unknown || (dataSource.LastKnownOfflineMode & mode) == mode);

            // Strict form: besides the data source allowing it, the persisted mode must be
            // recorded and must hold every requested bit.
            return dataSource.AllowOffline(mode) && dataSource.LastKnownOfflineMode != OfflineMode.Unknown && (dataSource.LastKnownOfflineMode & mode) == mode;
        }

        /// <summary>
        /// Change the password protecting the offline mode
        /// </summary>
        public static void ChangeOfflineSecurity(OfflineSecurity offlineSecurity, string offlinePassword, bool promptForPassword)
        {
            // The wait progress is hidden in the finally block, so it disappears even if saving
            // options or passwords throws.
            UIService.ShowWaitProgress($"{MsgResources.ConfiguringOfflineDataSecuritySettings}...");

            try
            {
                // Save existing connection string and password in order to save them again when security is refreshed
                var list = DataSourceService.DataSources
                    .Where(ds => AllowOffline(ds))
                    .Select(ds => new { DataSource = ds, ConnectionString = ConnectionString(ds), OfflinePassword = ds.OfflinePassword })
                    .ToList();

                // The new password is hashed before it is compared and stored. The options
                // therefore hold a hash, which CompareAndMigrateOfflinePassword checks against.
                offlinePassword = UnsafeEncryptionManager.CreateHash(offlinePassword);

                OptionService.Options.PromptForOfflineAccess = promptForPassword;

                // Options change only when the security kind or the hash differs. For any kind
                // other than Password, the stored value becomes the empty secure string.
                if (OptionService.Options.OfflineSecurity != offlineSecurity ||
                    OptionService.Options.OfflinePassword.FromSecureString() != offlinePassword)
                {
                    OptionService.Options.OfflineSecurity = offlineSecurity;
                    OptionService.Options.OfflinePassword = offlineSecurity == OfflineSecurity.Password
                        ? offlinePassword.ToSecureString()
                        : StringUtils.EmptySecureString;
                }

                // SaveOptions runs even when nothing above changed, so PromptForOfflineAccess is
                // persisted on its own.
                OptionService.SaveOptions();

                // Every data source resets its offline password, not only the offline-capable ones
                // captured in the list.
                DataSourceService.DataSources.ForEach(ds =>
                {
                    ds.ResetOfflinePassword();
                });

                // Save encrypted connection string with the new security options
                list.ForEach(f =>
                {
                    // Order matters here. The connection strings and passwords were read before
                    // the options changed and before ResetOfflinePassword ran, and they are
                    // written back only after both.
                    f.DataSource.OfflineEngine.SavePassword(f.ConnectionString, f.OfflinePassword);
                });
            }
            finally
            {
                UIService.HideWaitProgress();
            }
        }

        /// <summary>
        /// Clear offline mode
        /// </summary>
        public static void Clear(BaseConnectionDataSource dataSource = null, bool clearDataSourceCache = true)
        {
            // Defaults to ConnectionManager.DataSource. If that is also null, AllowOffline returns
            // false and nothing happens.
            if (dataSource == null)
                dataSource = ConnectionManager.DataSource;

            if (AllowOffline(dataSource) == false)
                return;

            // The engine is cleared in both modes; only the data source's cache identity depends
            // on clearDataSourceCache.
            dataSource.OfflineEngine.ClearEngine();

            // Keep the data source cache when requested (modified document after saving on web)
            if (clearDataSourceCache == false)
                return;

            // Resets the cache ID to null and the version to a new eight-byte array.
            // PreloadConnections later overwrites both from the engine.
            dataSource.ConnectionCacheID = null;
            dataSource.ConnectionCacheVersion = new byte[8];
        }

        public static void ClearAllOfflineFiles()
        {
            // Only data sources that currently allow offline are cleared. ToList takes that
            // selection before any ClearOfflineFile call runs.
            UIService.ShowWaitProgress(MsgResources.ClearingOfflineData);

            try
            {
                DataSourceService.DataSources.Where(ds => AllowOffline(ds)).ToList().ForEach(ClearOfflineFile);
            }
            finally
            {
                UIService.HideWaitProgress();
            }
        }

        /// <summary>
        /// Clear the cache and re-download the data
        /// </summary>
        /// <param name="dataSource">Name of the data source to clear</param>
        /// <returns>Successfull clear of the file</returns>
        public static bool ClearCache(BaseConnectionDataSource dataSource, Action<string> report = null)
        {
            // A null data source counts as success, the same as a missing file.
            if (dataSource == null)
                return true;

            LogManager.LogDebug($"Clear cache: {dataSource.Name} [{dataSource.DataSourceType}]", DebugLevel.System);

            // Offline file does not exist, no need to clear it.
            var offlineFile = OfflineFileName(dataSource.OfflineEngine);

            if (!File.Exists(offlineFile))
            {
                LogOrReport($"ClearCache - File does not exist ({offlineFile})", report);
                return true;
            }

            // Two attempts in all. Each IOException consumes one attempt, while any other
            // exception is logged or reported and then rethrown at once.
            int retry = 2;
            var success = false;

            while (retry > 0)
            {
                try
                {
                    // Releases the engine's resources, then forces a collection and waits for
                    // finalizers, with short pauses around them. This gives released file handles
                    // a chance to close before the delete.
                    dataSource.OfflineEngine.ReleaseResources();
                    System.Threading.Thread.Sleep(100);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    System.Threading.Thread.Sleep(100);

                    // Deletes the file and resets the engine; Initialize(true) then recreates a
                    // fresh file.
                    dataSource.OfflineEngine.ClearOfflineFile(true);
                    dataSource.OfflineEngine.ClearEngine();

                    LogOrReport($"ClearCache - Offline file has been deleted, recreating new file", report);
                    retry = 0;
                    success = true;

                    dataSource.OfflineEngine.Initialize(true);
                }

                // in case of using the same instance of the engine while doing the merge
                catch (IOException ex)
                {
                    LogOrReport($"ClearCache - {offlineFile}", report);
                    LogOrReport(ex, report);

                    retry--;
                }
                catch (Exception ex)
                {
                    LogOrReport($"ClearCache - {offlineFile}", report);
                    LogOrReport(ex, report);
                    throw;
                }
            }

            // If both attempts fail, the path is added once to DeleteOnStartUp and the options are
            // saved. A path already listed is not added twice, and false is returned in either
            // case.
            if (success)
                return true;

            if (OptionService.Options.DeleteOnStartUp.Contains(offlineFile))
                return false;

            OptionService.Options.DeleteOnStartUp.Add(offlineFile);
            OptionService.SaveOptions();

            return false;
        }

        /// <summary>
        /// Walks from the data source to its private data source. After clearing the given one, the
        /// loop continues with the private data source unless the current one is itself in private
        /// vault mode. It stops when there is no private data source or when offline is not
        /// allowed.
        /// </summary>
        public static void ClearOfflineFile(BaseConnectionDataSource dataSource = null)
        {
            if (dataSource == null)
                dataSource = ConnectionManager.DataSource;

            do
            {
                if (!AllowOffline(dataSource))
                    break;

                dataSource.ResetConnectionCache();
                dataSource.OfflineEngine.Initialize(false);

                // For custom offline sources only the cache reset and engine initialization above
                // run; the file delete and the engine clear are skipped.
                if (!dataSource.IsCustomOffline)
                {
                    dataSource.OfflineEngine.ClearOfflineFile(true);
                    dataSource.OfflineEngine.ClearEngine();
                }
                if (dataSource.PrivateVaultMode)
                    break;

                dataSource = PrivateConnectionManager.GetPrivateDataSource(dataSource);
            } while (dataSource != null);
        }

        /// <summary>
        /// Drains remaining queued merges on the calling thread. With quitOnEmpty, ProcessQueue
        /// writes its pending actions and returns once the queue is empty instead of waiting for
        /// more.
        /// </summary>
        public static void Close()
        {
            try
            {
                UIService.ShowWaitProgress(MsgResources.SavingOfflineFile);

                ProcessQueue(queue, true);
            }
            finally
            {
                UIService.HideWaitProgress();
            }
        }

        /// <summary>
        /// Compare the password with the hash password of the datasource meta
        /// </summary>
        /// <param name="password">Non-hashed password</param>
        /// <returns>True if the passwords are identicals</returns>
        public static bool CompareAndMigrateOfflinePassword(SecureString password)
        {
            // Hashes the clear-text password the same way ChangeOfflineSecurity does and compares
            // the result to the stored hash as plain strings.
            var hash1 = UnsafeEncryptionManager.CreateHash(password.FromSecureString());
            var hash2 = OptionService.Options.OfflinePassword.FromSecureString();

            return hash1 == hash2;
        }

        /// <summary>
        /// Ordinal and case-insensitive. Two nulls count as equal, but a null and a value do not.
        /// </summary>
        public static bool CompareCacheID(string originalId, string currentId)
        {
            return string.Equals(originalId, currentId, StringComparison.OrdinalIgnoreCase);
        }

        public static string ConnectionString(BaseConnectionDataSource dataSource)
        {
            return dataSource?.OfflineEngine.ConnectionString;
        }

        /// <summary>
        /// Shows the diagnose view that matches the configured engine type. Binary has no view
        /// here, and the result is true in every case.
        /// </summary>
        public static bool DiagnoseOfflineCache(BaseConnectionDataSource dataSource)
        {
            switch (OfflineEngineType)
            {
                case OfflineEngineType.Sqlite:
                    ShowDiagnoseSQLiteOfflineCache(dataSource, true);
                    break;
                case OfflineEngineType.OpenMcdf:
                    ShowDiagnoseMCDFOfflineCache(dataSource);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Get the data source settings contained in the offline file
        /// </summary>
        public static DataSourceSettings GetDataSourceSettings(ConnectionEngine engine)
        {
            // Returns null when there is no data source, no offline file, offline is not allowed,
            // or the stored settings are empty. A stored value that fails to deserialize is logged
            // and replaced by default settings instead of null.
            var dataSource = engine?.DataSource;

            if (dataSource == null)
                return null;

            if (!OfflineFileExists(dataSource.OfflineEngine))
                return null;

            // The datasource is not ready yet. Wait to know the answer.
            if (!AllowOffline(dataSource))
                return null;

            using (DebugStopwatchManager.Create("OfflineManager.GetDataSourceSettings"))
            {
                // The offline engine is currently loaded for GoOffline event, just retrieve the necessary info.
                dataSource.OfflineEngine.Initialize(false);

                var settings = dataSource.OfflineEngine.GetDataSourceSettings();

                if (string.IsNullOrEmpty(settings))
                    return null;

                try
                {
                    return SerializationManager.LoadObjectFromString<DataSourceSettings>(settings, false);
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex);
                    return new DataSourceSettings();
                }
            }
        }

        /// <summary>
        /// Works on a clone, so the caller's data source keeps its repository. The clone points at
        /// the default repository, and the engine is looked up under the meta key, so one meta
        /// engine is shared per data source ID.
        /// </summary>
        public static BaseOfflineEngine GetMetaOfflineEngine(BaseConnectionDataSource dataSource)
        {
            dataSource = dataSource.Clone();
            dataSource.RepositoryID = RepositoryManager.DefaultRepositoryID.ToString();

            return InternalGetOfflineEngine(dataSource, true);
        }

        /// <summary>
        /// Collects edits from the public engine and, when there is one, its private vault engine.
        /// A private-vault engine passed in is swapped for its parent, so public edits come first
        /// in the list and private ones are appended.
        /// </summary>
        public static List<OfflineChange> GetOfflineEdits(ConnectionEngine engine)
        {
            using (DebugStopwatchManager.Create("GetOfflineEdits"))
            {
                // Validate state of the private vault
                ConnectionEngine privateEngine = null;

                if (engine.DataSource.PrivateVaultMode)
                {
                    privateEngine = engine;
                    engine = engine.DataSource.PrivateVaultParentDataSource.Engine;
                }

                var onlineChanges = engine.DataSource.OfflineEngine.GetOfflineEdits();

                // Stamps each change with the engine and repository it came from.
                // SyncOfflineChanges later matches live connections through c.Engine.
                onlineChanges.ForEach(c =>
                {
                    c.Engine = engine;
                    c.RepositoryName = engine.DataSource?.Repository?.Name;
                    c.RepositoryID = engine.DataSource?.RepositoryID;
                    c.Offline.RepositoryID = c.RepositoryID;
                });

	            // When a public engine was passed in, its private engine is looked up. With no
	            // private engine, or no private edits, only the public list is returned.
	            if ( privateEngine == null )
				    privateEngine = PrivateConnectionManager.GetPrivateDataSource(engine.DataSource)?.Engine;

                if (privateEngine == null)
                    return onlineChanges;
                
                var privateChanges = privateEngine.DataSource.OfflineEngine.GetOfflineEdits();

                if (privateChanges.IsNullOrEmpty())
                    return onlineChanges;

                privateChanges.ForEach(c =>
                {
                    c.Engine = privateEngine;
                    // Private edits are labelled with the personal vault resource text instead of
                    // a repository name.
                    c.RepositoryName = UIResources.gbPersonalVault;
                    c.RepositoryID = privateEngine.DataSource.RepositoryID;
                    c.Offline.RepositoryID = c.RepositoryID;
                });

                onlineChanges.AddRange(privateChanges);

                return onlineChanges;
            }
        }

        public static BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource)
        {
            return InternalGetOfflineEngine(dataSource);
        }

        public static RepositoryEntity[] GetOfflineRepositories()
        {
            var file = FileService.RepositoriesFileName;

            if (!File.Exists(file))
            {
                return new RepositoryEntity[0];
            }

            return (RepositoryEntity[])SerializationManager.LoadObjectFromFile(file, typeof(RepositoryEntity[]));
        }

        /// <summary>
        /// Offers to go offline after a failure. Returns true if already offline or after GoOffline
        /// runs. Returns false when offline is unsupported, the server answers a ping, two-factor
        /// must be prompted before going offline, or the user declines.
        /// </summary>
        public static bool GoOfflineFromException()
        {
            if (IsOffline)
                return true;

            if (!IsSupported)
                return false;

            if (ConnectionService.DataSource == null)
                return false;

            // A successful ping means the server still answers, so offline mode is not offered.
            if (ConnectionService.DataSource.SupportPingOnline && ConnectionService.DataSource.PingOnline())
                return false;

            var serverInfo = DataSourceService.DataSource.GetResolvedTwoFactorInfo();

            // If server requested two factor, we will be unable to ask question to the user.
            if (serverInfo != null && serverInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
                EngineCurrencyManager.DataSourceEngine.DataSourceSettings.PromptForTwoFactorBeforeGoingOffline)
                return false;

            if (!UIService.ShowConfirmationMessage(MsgResources.UnableToConnectGoOffline))
                return false;

            GoOffline(ConnectionService.DataSource);

            return true;
        }

        public static bool HasEngine(BaseConnectionDataSource dataSource)
        {
            // False when the data source or its engine is null.
            return dataSource?.OfflineEngine?.Exists ?? false;
        }

        /// <summary>
        /// Check if a datasource contains offline modifications used by the AutoSync method
        /// </summary>
        /// <param name="engine">Datasource to check</param>
        /// <returns>True if the file contains modifications</returns>
        public static bool HasOfflineChanges(ConnectionEngine engine)
        {
            // Checks both the public engine and the private vault engine, resolving either one
            // from the other as GetOfflineEdits does. The || stops at the first engine that has
            // changes.
            using (DebugStopwatchManager.Create("HasOfflineChanges"))
            {
                if (engine == null)
                    return false;

                ConnectionEngine privateEngine;

                if (engine.DataSource.PrivateVaultMode)
                {
                    privateEngine = engine;
                    engine = engine.DataSource.PrivateVaultParentDataSource.Engine;
                }
                else
                {
                    privateEngine = PrivateConnectionManager.GetPrivateDataSource(engine.DataSource)?.Engine;
                }

                return InternalHasOfflineChanges(engine) || InternalHasOfflineChanges(privateEngine);
            }
        }

        /// <summary>
        /// Loads the repository and security info stored in the offline file and applies them.
        /// Returns true when there is nothing to load (private vault or custom offline) or the file
        /// has not expired. Returns false when no security info can be read, or when the file has
        /// expired, in which case the offline files are cleared.
        /// </summary>
        public static bool LoadSecurity(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            // We will be using the policy of the Parent Data Source.
            if (dataSource.PrivateVaultMode)
                return true;

            // Nothing to load
            if (dataSource.IsCustomOffline)
                return true;

            // The repository is loaded first. A failure there is only logged and does not stop the
            // security load.
            InternalLoadRepository(dataSource);

            SecurityInfo info = InternalLoadSecurity(dataSource);

            if (info == null)
            {
                // An error occurred
                if (OptionService.Options.IsDebugLevel(DebugLevel.SecuritySignatureVerification))
                    ProfileService.LogDebug("Not offline security was found, return false");
                return false;
            }

            // Security logging
            if (OptionService.Options.IsDebugLevel(DebugLevel.SecuritySignatureVerification))
            {
                // Logs each security field at this debug level. For the offline hash only a mask
                // of asterisks, or an empty string, is written.
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("Offline Security Info"));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage(">>>>>>>>>>>>>>>>>>>>>"));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("CanAdd: {0}", info.CanAdd));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("CanDelete: {0}", info.CanDelete));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("CanEdit: {0}", info.CanEdit));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage(">   GroupInfos:"));
                if (!info.GroupInfos.IsNullOrEmpty())
                    info.GroupInfos.ForEach(v => ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("    {0}", v)));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("IsAdministrator: {0}", info.IsAdministrator));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("OfflineHash: {0}", string.IsNullOrEmpty(info.OfflineHash) ? string.Empty : "********"));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("OfflineUser: {0}", info.OfflineUser));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage(">   SecurityValues:"));
                if (!info.SecurityValues.IsNullOrEmpty())
                    info.SecurityValues.ForEach(v => ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("    {0}", v)));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("UserInfoID: {0}", info.UserInfoID));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("UserOverrideString: {0}", info.UserOverrideString));
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage(">>>>>>>>>>>>>>>>>>>>>"));
            }

            if (dataSource.OfflineEngine != null)
            {
                // The engine keeps the hash and user so DoSave can carry them into the next
                // SecurityInfo it stores.
                dataSource.OfflineEngine.OfflineHash = info.OfflineHash;
                dataSource.OfflineEngine.OfflineUserName = info.OfflineUser;
            }

            // isLoadingSecurity makes SetUserOverrides ignore calls while the info is applied. The
            // finally block clears it even if SetOfflineSecurityInfo throws.
            isLoadingSecurity = true;

            try
            {
                SecurityManager.SetOfflineSecurityInfo(info);
            }
            finally
            {
                isLoadingSecurity = false;
            }

            if (dataSource.OfflineEngine == null)
                return true;

            // An expired file is cleared together with the private vault's file, and false is
            // returned even though the security info was already applied.
            if (!dataSource.OfflineEngine.IsExpired)
                return true;

            ClearOfflineFile(dataSource);

            return false;
        }

        /// <summary>
        /// Each Log method below writes an encrypted record only when the current data source
        /// allows the full offline mode. ProcessOfflineData replays these records once online.
        /// </summary>
        public static void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logConnectionClosedInfo));
        }

        /// <summary>
        /// Builds a plain LogConnectionInfo tagged as ConnectionInformation, since no dedicated
        /// info type is passed in.
        /// </summary>
        public static void LogConnectionInformation(Connection connection, string dataSourceID, string message)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(LogConnectionInfoType.ConnectionInformation, connection, dataSourceID, message));
        }

        public static void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logConnectionOpenedInfo));
        }

        public static void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo logCredentialsSentToPluginInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logCredentialsSentToPluginInfo));
        }

        public static void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logMacroScriptToolExecutionInfo));
        }

        public static void LogVPNClosed(LogVPNClosedInfo logVpnClosedInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logVpnClosedInfo));
        }

        public static void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo)
        {
            if (!AllowOffline())
                return;

            SaveOfflineData(ToOfflineData(logVpnOpenedInfo));
        }

        /// <summary>
        /// Queues connections for the background writer. Nothing is queued for a null or custom
        /// offline data source, or when offline is not allowed. The engine is initialized on the
        /// caller's thread before queueing.
        /// </summary>
        public static void Merge(BaseConnectionDataSource dataSource, Connection[] connections)
        {
            if (dataSource == null) return;

            if (dataSource.IsCustomOffline) return;

            if (AllowOffline(dataSource) == false)
                return;

            dataSource.OfflineEngine.Initialize(false);

            // The queued instances are the results of Copy. SyncToOfflineFile disposes those
            // instances after writing them.
            connections = connections.Select(c => c.Copy()).ToArray();

            var action = new OfflineActionSync()
            {
                Connections = connections,
                DataSource = dataSource
            };

            queue.Enqueue(action);
        }

        /// <summary>
        /// Unlike the array overload, a null data source falls back to the current one, and a null
        /// connection is ignored.
        /// </summary>
        public static void Merge(BaseConnectionDataSource dataSource, Connection connection)
        {
            if (connection == null)
                return;

            if (dataSource == null)
                dataSource = ConnectionService.DataSource;

            if (dataSource.IsCustomOffline) return;

            if (AllowOffline(dataSource) == false)
                return;

            dataSource.OfflineEngine.Initialize(false);

            connection = connection.Copy();

            var action = new OfflineActionSync
            {
                Connections = new[] { connection },
                DataSource = dataSource
            };

            queue.Enqueue(action);
        }

        public static bool OfflineFileExists(BaseOfflineEngine offlineEngine)
        {
            return File.Exists(OfflineFileName(offlineEngine));
        }

        public static string OfflineFileName(BaseConnectionDataSource dataSource)
        {
            return dataSource?.OfflineEngine.OfflineFileName;
        }

        /// <summary>
        /// Zero for a null data source or one not allowed offline; otherwise the size of the file
        /// at the engine's path.
        /// </summary>
        public static long OfflineFileSize(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return 0;

            return AllowOffline(dataSource) ? OfflineFileName(dataSource.OfflineEngine).GetFileSize() : 0;
        }

        /// <summary>
        /// True only if all offline bits are allowed and offline data exists. Custom offline
        /// sources report their own availability; others need an unexpired offline file.
        /// </summary>
        public static bool OfflineModeAvailable(BaseConnectionDataSource dataSource, bool acceptUnknownLastKnownOfflineMode = true, string repositoryID = null)
        {
            if (dataSource == null)
                return false;

            // A different repository is checked on a clone, leaving the caller's data source
            // unchanged.
            if (!string.IsNullOrEmpty(repositoryID) && dataSource.RepositoryID != repositoryID)
            {
                dataSource = dataSource.Clone();
                dataSource.RepositoryID = repositoryID;
            }

            if (AllowOffline(dataSource, OfflineMode.All, acceptUnknownLastKnownOfflineMode) == false)
                return false;

            if (dataSource.IsCustomOffline)
                return dataSource.IsCustomOfflineModeAvailable;

            return OfflineFileExists(dataSource.OfflineEngine) && !dataSource.OfflineEngine.IsExpired;
        }

        /// <summary>
        /// Loads connections from the offline file. Returns an empty sequence when offline is not
        /// allowed, no file exists (after a full Clear), or offline security fails to load. Returns
        /// null if the engine yields null; otherwise returns a prepared list.
        /// </summary>
        public static IEnumerable<Connection> PreloadConnections(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return Enumerable.Empty<Connection>();

            if (AllowOffline(dataSource) == false)
                return Enumerable.Empty<Connection>();

            if (OfflineFileExists(dataSource.OfflineEngine) == false && dataSource.IsCustomOffline == false)
            {
                Clear(dataSource);
                return Enumerable.Empty<Connection>();
            }

            // An existing file keeps the data source's cache identity; only the engine is cleared
            // before it is reinitialized.
            Clear(dataSource, false);

            if (SecurityManager.LoadOfflineSecurity(dataSource) == false)
                return Enumerable.Empty<Connection>();

            dataSource.OfflineEngine.Initialize(false);

            // The data source takes the engine's version and cache ID. DoSave later writes these
            // back through UpdateOffline.
            dataSource.ConnectionCacheVersion = dataSource.OfflineEngine.Version;
            dataSource.ConnectionCacheID = dataSource.OfflineEngine.CacheID.ToString();

            IEnumerable<Connection> connections = dataSource.OfflineEngine.LoadConnectionsFromOfflineFile();

            if (connections == null)
                return null;

            var localConnections = connections.ToList();
            dataSource.Offline.PrepareConnections(localConnections);

            return localConnections;
        }

        /// <summary>
        /// Replays saved offline log records only while online and with the full offline mode
        /// allowed. A file that throws is logged and deleted, so a bad record is not replayed again
        /// on every call.
        /// </summary>
        public static void ProcessOfflineData()
        {
            if (IsOffline)
                return;

            if (!AllowOffline())
                return;

            var offlineDataFileNames = FileService.GetOfflineDataFileNames();

            using (DebugStopwatchManager.Create("OfflineManager.ProcessOfflineData"))
            {
                foreach (var file in offlineDataFileNames)
                {
                    try
                    {
                        ProcessOfflineFile(file);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        LogManager.LogDebug($"File: {file}");

                        DeleteOfflineFile(file);
                    }
                }
            }
        }

        public static void RemoveConnection(BaseConnectionDataSource dataSource, Connection connection)
        {
            dataSource?.OfflineEngine.Remove(connection);
        }

        /// <summary>
        /// Clears the file and the engine without the AllowOffline check and private vault walk of
        /// ClearOfflineFile.
        /// </summary>
        public static void Reset(BaseConnectionDataSource dataSource)
        {
            dataSource.OfflineEngine.ClearOfflineFile(false);
            dataSource.OfflineEngine.ClearEngine();
        }

        /// <summary>
        /// Revert changes
        /// </summary>
        /// <param name="rollback">Collection of connections to revert</param>
        /// <param name="changes">Collection of connections to revert</param>
        public static void RevertChanges(OfflineRollback rollback, List<OfflineChange> changes)
        {
            // Restores the engine to the state captured in the rollback. Listed changes are rolled
            // back and the version restored. For a non-private engine, the private vault content
            // and user overrides are restored with their original IDs and hashes.
            if (rollback?.OfflineEngine == null)
                return;

            if (changes != null)
                rollback.OfflineEngine.RollbackChanges(changes);

            rollback.OfflineEngine.SetVersion(rollback.Version);

            if (rollback.Engine.DataSource.PrivateVaultMode)
                return;

            rollback.OfflineEngine.SetPrivateVault(rollback.PrivateConnections, rollback.PrivateVaultCacheID, rollback.PrivateVaultCacheIDOriginal);
            rollback.OfflineEngine.SetUserOverrides(rollback.UserOverrides, rollback.UserOverridesHash, rollback.UserOverridesHashOriginal);
        }

        /// <summary>
        /// Save known repositories port for the offline mode
        /// </summary>
        public static void SaveOfflineRepositories(RepositoryEntity[] entities)
        {
            // A null input is saved as an empty array, which matches what GetOfflineRepositories
            // returns when no file exists.
            if (entities == null)
                entities = new RepositoryEntity[0];

            SerializationManager.SaveObjectToFile(FileService.RepositoriesFileName, entities);
        }

        public static void SaveRenameToOffline(BaseConnectionDataSource dataSource, Connection[] connections, string oldValue, string newValue)
        {
            if (dataSource == null)
                return;

            // ReplaceGroup serves as the filter, so only connections it reports true for are kept.
            // One renamed connection is synced directly; several are wrapped in one engine batch,
            // with EndBatch in a finally block.
            var renamedConnections = connections.Where(c => c.ReplaceGroup(oldValue, newValue)).ToList();

            switch (renamedConnections.Count)
            {
                case 0:
                    return;

                case 1:
                    SyncWithOffline(renamedConnections.First(), dataSource);
                    return;

                default:
                    dataSource.OfflineEngine.BeginBatch();
                    try
                    {
                        foreach (var c in renamedConnections)
                            SyncWithOffline(c, dataSource);
                    }
                    finally
                    {
                        dataSource.OfflineEngine.EndBatch();
                    }
                    return;
            }
        }

        /// <summary>
        /// Reads the stored security info and replaces its offline hash with the hash of the new
        /// password. The object is assigned back through the SecurityInfoObject setter. Without an
        /// engine or stored info, nothing happens.
        /// </summary>
        public static void SetOfflinePasswordHash(SecureString password)
        {
            var engine = CurrentOfflineEngine;

            if (engine == null)
                return;

            var info = CurrentOfflineEngine.SecurityInfoObject;

            if (info == null)
                return;

            var hash = UnsafeEncryptionManager.CreateHash(password.FromSecureString());

            info.OfflineHash = hash;

            engine.SecurityInfoObject = info;
        }

        /// <summary>
        /// Offline, a new random cache ID marks the private vault content as changed and leaves the
        /// original ID alone. Online, both IDs get the server's value.
        /// SyncOfflinePrivateVaultChanges later compares the two IDs to decide whether offline
        /// changes exist.
        /// </summary>
        public static void SetPrivateConnections(string content, string cacheId, BaseConnectionDataSource dataSource = null)
        {
            if (dataSource == null)
                dataSource = ConnectionManager.DataSource;

            if (dataSource == null)
                return;

            if (AllowOffline(OfflineMode.Cache) == false)
                return;

            dataSource.OfflineEngine.PrivateConnections = content;

            if (IsOffline)
                dataSource.OfflineEngine.PrivateConnectionCacheID = Guid.NewGuid().ToString();
            else
            {
                dataSource.OfflineEngine.PrivateConnectionCacheID = cacheId;
                dataSource.OfflineEngine.PrivateConnectionCacheIDOriginal = cacheId;
            }
        }

        public static void SetUserOverrides(string content)
        {
            // We are loading the Security Info, do not save informations to the database
            // It can create an infinite loop
            if (isLoadingSecurity)
                return;

            var engine = CurrentOfflineEngine;

            if (engine == null)
                return;

            // This method was called because user was in online mode.
            // If this is an offline change, then HasOfflineUserSpecificSettingsChanges will be true
            if (!IsOffline && engine.HasOfflineUserSpecificSettingsChanges)
                return;

            if (AllowOffline(OfflineMode.Cache) == false)
                return;

            // Same scheme as SetPrivateConnections, with a hash in place of an ID.
            // UserOverridesHash follows each stored content, while UserOverridesHashOriginal is
            // updated only online, so the two differ after an offline edit.
            engine.UserOverrides = content;

            if (string.IsNullOrEmpty(content))
            {
                engine.UserOverridesHash = string.Empty;

                if (!IsOffline)
                    engine.UserOverridesHashOriginal = string.Empty;

                return;
            }

            // The 32-bit hash is stored as decimal text. SyncOfflineUserOverrideChanges hashes the
            // online content the same way so the strings can be compared.
            var hash = content.GetHashCode32().ToString();

            engine.UserOverridesHash = hash;

            if (!IsOffline)
                engine.UserOverridesHashOriginal = hash;
        }

        /// <summary>
        /// Writes one edited connection into the offline store, and only while offline. Custom
        /// offline sources save through the data source directly. Others store a copy together with
        /// its pending action (null when None) and the original data the engine already holds for
        /// it.
        /// </summary>
        public static void SyncWithOffline(Connection connection, BaseConnectionDataSource dataSource)
        {
            if (connection == null) return;

            if (dataSource == null) return;

            if (IsOffline == false) return;

            if (AllowOffline(dataSource) == false)
                return;

            if (dataSource.IsCustomOffline)
            {
                dataSource.SaveConnection(connection);
                return;
            }

            connection = connection.Copy();

            dataSource.OfflineEngine.Initialize(false);

            dataSource.OfflineEngine.AddOrUpdate(connection, connection.OfflineAction == OfflineAction.None ? null : connection.OfflineAction, dataSource.OfflineEngine.GetOriginalData(connection));
        }

        /// <summary>
        /// Falls back to the current engine when no data source is given; a null engine does
        /// nothing.
        /// </summary>
        public static void UpdateCurrentOfflineDatasourceSettings(BaseConnectionDataSource dataSource)
        {
            var offlineEngine = dataSource?.OfflineEngine ?? CurrentOfflineEngine;

            // Save in the parent MCDF.
            if (offlineEngine?.DataSource?.PrivateVaultMode == true)
                return;

            offlineEngine?.UpdateDataSourceSettings();
        }

        /// <summary>
        /// Sends the message to the report callback when one is given, as ClearCache does for its
        /// caller. Otherwise exceptions go to the silent error log and text goes to the info log.
        /// Null exceptions and empty text are ignored.
        /// </summary>
        internal static void LogOrReport(Exception ex, Action<string> report = null)
        {
            if (ex == null)
                return;

            if (report == null)
            {
                LogManager.LogSilentError(ex);
            }
            else
                report(ex.Message);
        }

        internal static void LogOrReport(string value, Action<string> report = null)
        {
            if (string.IsNullOrEmpty(value))
                return;

            if (report == null)
                LogManager.LogInfo(value);
            else
                report(value);
        }

        internal static string OfflineFileName(BaseOfflineEngine offlineEngine)
        {
            return offlineEngine.OfflineFileName;
        }

        /// <summary>
        /// Read-modify-write of the settings stored in the offline file. Only SecurityProviderName
        /// changes before the whole object is serialized back under the DataSourceSetting property.
        /// </summary>
        internal static void SetSecurityProvider(BaseConnectionDataSource dataSource, string securityProviderName)
        {
            var engine = GetOfflineEngine(dataSource);
            var settings = SerializationManager.LoadObjectFromString<DataSourceSettings>(engine.GetDataSourceSettings(), false);
            settings.SecurityProviderName = securityProviderName;
            engine.SetProperty("DataSourceSetting", SerializationManager.SaveObjectToString(settings));
        }

        /// <summary>
        /// Only access-denied errors are swallowed; other IO errors from File.Delete propagate to
        /// the caller.
        /// </summary>
        private static void DeleteOfflineFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Runs on a pool thread from Save and writes metadata into the offline file inside one
        /// engine batch. KickOutNotCurrent is checked again before each step because the current
        /// data source can change while this thread works. Any such early return still reaches
        /// EndBatch in the finally block.
        /// </summary>
        private static void DoSave(object item)
        {
            if (!(item is BaseConnectionDataSource dataSource))
                return;

            if (AllowOffline(dataSource) == false)
                return;

            using (DebugStopwatchManager.Create("OfflineManager.SaveMeta"))
            {
                if (KickOutNotCurrent(dataSource)) return;

                dataSource.OfflineEngine.Initialize(false);

                try
                {
                    dataSource.OfflineEngine.BeginBatch();

                    if (KickOutNotCurrent(dataSource)) return;

                    // Security info and the repository go only into a non-private file. A private
                    // vault file gets only the expiration, version and cache ID, since the
                    // settings call also returns early for it.
                    if (!dataSource.PrivateVaultMode)
                    {
                        // Save Security Info
                        using (DebugStopwatchManager.Create("SaveSecurityInfo"))
                        {
                            var newInfo = SecurityManager.GetOfflineSecurityInfo();

                            var oldInfo = dataSource.OfflineEngine.SecurityInfoObject ?? new SecurityInfo();

                            // OfflineUserName may be null if we are going online and the engine is disposing on the main thread.
                            newInfo.OfflineUser = dataSource.OfflineEngine.OfflineUserName ?? oldInfo.OfflineUser;
                            // The hash follows the same rule as the user: the engine's value wins,
                            // otherwise the one already stored is kept.
                            newInfo.OfflineHash = dataSource.OfflineEngine.OfflineHash ?? oldInfo.OfflineHash;

                            dataSource.OfflineEngine.SecurityInfoObject = newInfo;
                        }

                        // Save Repository
                        if (KickOutNotCurrent(dataSource)) return;
                        using (DebugStopwatchManager.Create("Repository"))
                        {
                            dataSource.OfflineEngine.Repository = SerializationManager.SaveObjectToString(dataSource.Repository);
                        }
                    }

                    // Update Expiration Date / Version / CacheID
                    if (KickOutNotCurrent(dataSource)) return;
                    using (DebugStopwatchManager.Create("Expiration"))
                    {
                        int minutes = EngineCurrencyManager.DataSourceEngine.DataSourceSettings.OfflineModeExpiration;

                        // A setting below 1 means one year from now; otherwise the value is added
                        // as days. For example, 30 gives an expiration thirty days from now, while
                        // 0 or a negative value gives one year.
                        DateTime expiration = minutes < 1 ? DateTime.Now.AddYears(1) : DateTime.Now.AddDays(minutes);

                        UpdateOffline(dataSource, dataSource.ConnectionCacheID, dataSource.ConnectionCacheVersion, expiration);
                    }

                    // Save DataSourceSettings
                    if (KickOutNotCurrent(dataSource)) return;
                    using (DebugStopwatchManager.Create("DataSourceSettings"))
                    {
                        UpdateCurrentOfflineDatasourceSettings(dataSource);
                    }

                    // Raise event for added data to be saved in cache
                    Saving?.Invoke(dataSource);
                }
                finally
                {
                    dataSource.OfflineEngine.EndBatch();
                }
            }
        }

        /// <summary>
        /// Deserializes the data the engine kept for this connection. ProcessRejects merges it back
        /// to undo an offline change or delete.
        /// </summary>
        private static Connection GetOriginalConnection(Connection connection, BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return null;

            if (connection == null)
                return null;
            return SerializationManager.LoadObjectFromString<Connection>(dataSource.OfflineEngine.GetOriginalData(connection), false);
        }

        /// <summary>
        /// Called only from GoOffline after three wrong offline passwords. It resets the cache
        /// identity to the minimum version and unloads the current engine, then clears offline data
        /// for the current data source and logs the user off.
        /// </summary>
        private static void GoDisconnected()
        {
            var engine = CurrentOfflineEngine;

            if (engine == null)
                return;

            if (engine.DataSource != null)
            {
                engine.DataSource.ConnectionCacheVersion = BaseConnectionDataSource.MinVersion;
                engine.DataSource.ConnectionCacheID = null;
            }

            engine.OfflineUnloaded();

            Clear();

            ConnectionService.Logoff();
        }

        /// <summary>
        /// Creates an engine once per key, under the lock. Example: ID abc with repository ID XYZ
        /// gives the key abc_xyz, while the meta engine for the same ID gives abc__META.
        /// </summary>
        private static BaseOfflineEngine InternalGetOfflineEngine(BaseConnectionDataSource dataSource, bool metaEngine = false)
        {
            if (dataSource == null)
                return null;

            lock (engineMappingsLock)
            {
                var key = $"{dataSource.ID}_{(metaEngine ? "_META" : dataSource.RepositoryID.ToLower())}";

                if (engineMappings.ContainsKey(key))
                {
                    var engine = engineMappings[key];

                    // A cached regular engine is rebound to whichever data source instance asks
                    // for it. A meta engine keeps its first data source unless that is null.
                    if (engine.DataSource != dataSource && (!metaEngine || engine.DataSource == null))
                        engine.DataSource = dataSource;

                    return engine;
                }
                else
                {
                    // New engines use the configured engine type, so changing that option affects
                    // only keys not yet cached.
                    var engine = GetOfflineEngine(dataSource, OfflineEngineType);
                    engine.IsMeta = metaEngine;
                    engineMappings.Add(key, engine);

                    return engine;
                }
            }
        }

        /// <summary>
        /// Reports false during a sync, so edits that are being replayed do not count as pending.
        /// </summary>
        private static bool InternalHasOfflineChanges(ConnectionEngine engine)
        {
            if (engine?.OfflineEngine == null)
                return false;

            if (IsSyncingChanges)
                return false;

            // Do not initiate the engine if no file exists. We will create if if the changes are saved.
            if (!OfflineFileExists(engine.OfflineEngine))
                return false;

            return AllowOffline(engine) && engine.OfflineEngine.HasOfflineChanges;
        }

        /// <summary>
        /// The repository entity stored in the offline file replaces the data source's repository.
        /// If reading or parsing fails, the failure is logged and the current repository stays.
        /// </summary>
        private static void InternalLoadRepository(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return;

            try
            {
                var securityInfo = SerializationManager.LoadObjectFromString<RepositoryEntity>(dataSource.OfflineEngine.Repository, false);
                dataSource.Repository = securityInfo;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Any exception while reading the stored security info becomes null, which LoadSecurity
        /// treats as a failed load.
        /// </summary>
        private static SecurityInfo InternalLoadSecurity(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return null;

            try
            {
                return dataSource.OfflineEngine.SecurityInfoObject;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Lets work continue for the current data source, or for a private vault whose parent is
        /// current. Anything else is logged at system level and the work stops.
        /// </summary>
        private static bool KickOutNotCurrent(BaseConnectionDataSource dataSource)
        {
            if (dataSource == ConnectionManager.DataSource)
                return false;

            if (dataSource.PrivateVaultParentDataSource == ConnectionManager.DataSource)
                return false;

            LogManager.LogDebug(DebugStopwatchManager.IndentMessage("Offline.DoSave is kicking out, datasource not current"), DebugLevel.System);

            return true;
        }

        /// <summary>
        /// Keeps the worker alive. Any exception out of ProcessQueue is logged and a new
        /// ProcessQueue call starts. The loop ends only when ProcessQueue returns normally, which
        /// happens once the queue is stopped.
        /// </summary>
        private static void MergeThread(object arg)
        {
            bool mergesucceeded = false;

            while (!mergesucceeded)
            {
                try
                {
                    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                    ProcessQueue(arg as BlockingQueue<OfflineActionSync>);
                    mergesucceeded = true;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }
        }

        /// <summary>
        /// Replays accepted changes online and returns how many failed. Each failure is logged and
        /// the remaining changes still run.
        /// </summary>
        private static int ProcessAccepts(OfflineRollback rollback, List<OfflineChange> changes)
        {
            if (changes.IsNullOrEmpty())
                return 0;

            var offlineEngine = rollback?.OfflineEngine;

            if (offlineEngine == null)
                return 0;

            var errorCount = 0;

            // Sort order: PowerShell entries first (OrderByDescending puts true before false),
            // then by the group-type flag, then deleted before new before everything else, then by
            // group path. Example: a deleted and a new connection of the same kind and group run
            // the delete first.
            changes = changes
                .Where(s => s.Accept.HasValue && s.Accept.Value)

                // Process items in the correct tree order
                .OrderByDescending(c => c.Offline.ConnectionType == ConnectionType.PowerShell) // Specific case for PowerShell, must be synchronized before all other actions.
                .ThenBy(c => ConnectionDefinitionManager.IsGroupType(c.Offline, true)) // We want groups before all other connections. (Create group before creating child)

                .ThenBy(c => c.Offline.OfflineAction == OfflineAction.Deleted ? 0 : c.Offline.OfflineAction == OfflineAction.New ? 1 : 2) // We want to add new group ASAP in case the group does not exists
                .ThenBy(c => c.Offline.Group) // Keep hierarchy to the possible extent.

                .ToList();


            changes.ForEach(s =>
            {
                Connection connection = s.Offline;

                try
                {
                    switch (connection.OfflineAction)
                    {
                        //The connection was deleted offline
                        case OfflineAction.Deleted:
                            ConnectionService.DeleteConnection(offlineEngine.DataSource, connection);
                            break;

                        // The connection was added offline; once online it is no longer pending.
                        case OfflineAction.New:
                            connection.OfflineAction = OfflineAction.None;
                            ConnectionService.AddConnection(offlineEngine.DataSource, connection, false, false, true);
                            break;

                        // The connection was edited offline
                        case OfflineAction.Changed:
                            connection.OfflineAction = OfflineAction.None;
                            ConnectionService.SaveConnection(offlineEngine.DataSource, connection, null, ConnectionDataSourceDestination.Online);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ++errorCount;
                    LogManager.LogInfo($@"Accept - Offline sync failed for Path\Name ""{connection}"" - ID ""{connection.ID}"" - Action ""{connection.OfflineAction}""");
                    LogManager.LogSilentError(ex);
                }
            });

            return errorCount;
        }

        /// <summary>
        /// Decrypts one saved record and passes it to the matching LogManager call. A null record
        /// returns before the delete, so its file remains. A log type not listed here is not
        /// logged, but its file is still deleted.
        /// </summary>
        private static void ProcessOfflineFile(string file)
        {
            OfflineData offlineData = UnsafeEncryptionManager.LoadObjectFromEncryptedFile<OfflineData>(file, false);

            if (offlineData == null)
                return;

            switch (offlineData.LogType)
            {
                case LogConnectionInfoType.Closed:
                    LogManager.LogConnectionClosed(ToLogConnectionClosedInfo(offlineData), false);
                    break;

                case LogConnectionInfoType.Opened:
                    LogManager.LogConnectionOpened(ToLogConnectionOpenedInfo(offlineData), false);
                    break;

                case LogConnectionInfoType.VpnClosed:
                    LogManager.LogVPNClosed(ToLogVPNClosedInfo(offlineData));
                    break;

                case LogConnectionInfoType.VpnOpened:
                    LogManager.LogVPNOpened(ToLogVPNOpenedInfo(offlineData));
                    break;
                case LogConnectionInfoType.MacroScriptToolExecution:
                    LogManager.LogMacroScriptToolExecution(ToLogMacroScriptToolExecutionInfo(offlineData));
                    break;

                case LogConnectionInfoType.CredentialsSentToPlugin:
                    LogManager.LogCredentialsSentToPlugin(offlineData.Connection, false);
                    break;

                case LogConnectionInfoType.ConnectionInformation:
                    LogManager.LogConnectionInformation(offlineData.Connection, offlineData.Message, false);
                    break;
            }

            DeleteOfflineFile(file);
        }

        /// <summary>
        /// Collects dequeued actions and writes them when the queue goes quiet. With actions
        /// pending and the queue empty, it waits 10 ms; if the queue is still empty, it groups the
        /// actions by data source ID and writes each group through SyncToOfflineFile. Example:
        /// three merges for one data source and one for another in quick succession become two
        /// SyncToOfflineFile calls.
        /// </summary>
        private static void ProcessQueue(BlockingQueue<OfflineActionSync> q, bool quitOnEmpty = false)
        {
            if (q == null)
                return;

            var pendingActions = new List<OfflineActionSync>();

            while (q.IsStopped == false)
            {
                if (pendingActions.Count > 0 && q.HasItems == false)
                {
                    System.Threading.Thread.Sleep(10);

                    if (!q.HasItems)
                    {
                        // Actions with no connections or no data source are left out of the
                        // groups.
                        var groups = pendingActions.Where(i => i != null && !ArrayUtils.IsNullOrEmpty(i.Connections) && i.DataSource != null).GroupBy(a => a.DataSource.ID).ToList();
                        // With multi-threading disabled, the writes are handed to
                        // ThreadManager.Invoke instead of running directly on this worker.
                        if (OptionService.Options.DisableOfflineMultiThread)
                        {
                            ThreadManager.Invoke(() => groups.ForEach(SyncToOfflineFile), true, false);
                        }
                        else
                        {
                            groups.ForEach(SyncToOfflineFile);
                        }

                        pendingActions.Clear();
                    }
                }

                // quitOnEmpty is checked after the write above, so Close returns only once what it
                // dequeued has been written.
                if (quitOnEmpty && q.HasItems == false)
                    return;

                pendingActions.Add(q.Dequeue());
            }
        }

        /// <summary>
        /// Undoes every change that was not accepted, including those with no answer, in the same
        /// order as ProcessAccepts. Deleted and changed connections are restored from their
        /// original data. Connections created offline are removed from the view and from the
        /// offline engine.
        /// </summary>
        private static int ProcessRejects(OfflineRollback rollback, List<OfflineChange> changes)
        {
            if (changes.IsNullOrEmpty())
                return 0;

            var offlineEngine = rollback?.OfflineEngine;

            if (offlineEngine == null)
                return 0;

            var errorCount = 0;

            changes
                .Where(s => !s.Accept.HasValue || !s.Accept.Value)
                // Process items in the correct tree order
                .OrderByDescending(c => c.Offline.ConnectionType == ConnectionType.PowerShell) // Specific case for PowerShell, must be synchronized before all other actions.
                .ThenBy(c => ConnectionDefinitionManager.IsGroupType(c.Offline, true)) // We want groups before all other connections. (Create group before creating child)

                .ThenBy(c => c.Offline.OfflineAction == OfflineAction.Deleted ? 0 : c.Offline.OfflineAction == OfflineAction.New ? 1 : 2) // We want to add new group ASAP in case the group does not exists
                .ThenBy(c => c.Offline.Group) // Keep hierarchy to the possible extent.

                .ToList().ForEach(s =>
                {
                    Connection connection = s.Offline;

                    try
                    {
                        switch (connection.OfflineAction)
                        {
                            //Undo - The connection was deleted offline
                            case OfflineAction.Deleted:
                                ConnectionService.DoMergeConnections(offlineEngine.DataSource, new[] { GetOriginalConnection(connection, offlineEngine.DataSource) }, true);
                                break;

                            //Undo - The connection was added offline
                            case OfflineAction.New:
                                ConnectionService.RemoveConnectionByID(connection.ID, rollback.OfflineEngine.DataSource.Engine);
                                offlineEngine.Remove(connection);
                                break;

                            // Undo - The connection was edited offline
                            case OfflineAction.Changed:
                                ConnectionService.DoMergeConnections(offlineEngine.DataSource, new[] { GetOriginalConnection(connection, offlineEngine.DataSource) }, true);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ++errorCount;
                        LogManager.LogInfo($@"Rejects - Offline sync failed for Path\Name ""{connection}"" - ID ""{connection.ID}"" - Action ""{connection.OfflineAction}""");
                        LogManager.LogSilentError(ex);
                    }
                });

            return errorCount;
        }

        /// <summary>
        /// Writes each log event to its own encrypted file in the offline data directory. Example:
        /// the fifth event saved gets a name of the form yyyy-MM-ddTHH-mm-ss_0005.off, with the
        /// colons of the sortable time format replaced so the name is valid on Windows. Past 9999
        /// the counter prints more digits.
        /// </summary>
        private static void SaveOfflineData(OfflineData offlineData)
        {
            if (offlineData == null)
                return;

            var file = $"{DateTime.Now.ToString("s").Replace(":", "-")}_{offlineOperationCounter:0000}{".off"}";

            file = Path.Combine(FileService.OfflineDataDirectory, file);

            offlineOperationCounter++;

            // The directory is created on first use, just before the write.
            if (!Directory.Exists(FileService.OfflineDataDirectory))
                Directory.CreateDirectory(FileService.OfflineDataDirectory);

            UnsafeEncryptionManager.SaveObjectToEncryptedFile(file, offlineData, Path.GetFileName(file));
        }

        /// <summary>
        /// DateTime.MinValue marks an unset date in OfflineData, so only dates that were set
        /// overwrite the ones the info object was built with.
        /// </summary>
        private static void SyncDates(OfflineData offlineData, LogConnectionInfo result)
        {
            if (offlineData.EndDateTime != DateTime.MinValue)
                result.EndDateTime = offlineData.EndDateTime;

            if (offlineData.EndDateTimeUtc != DateTime.MinValue)
                result.EndDateTimeUtc = offlineData.EndDateTimeUtc;

            if (offlineData.StartDateTime != DateTime.MinValue)
                result.StartDateTime = offlineData.StartDateTime;

            if (offlineData.StartDateTimeUtc != DateTime.MinValue)
                result.StartDateTimeUtc = offlineData.StartDateTimeUtc;
        }

        /// <summary>
        /// Reverse direction: the nullable end dates are copied only when they have a value, while
        /// the start dates use the MinValue test.
        /// </summary>
        private static void SyncDates(LogConnectionInfo info, OfflineData result)
        {
            if (info.StartDateTime != DateTime.MinValue)
                result.StartDateTime = info.StartDateTime;
            if (info.StartDateTimeUtc != DateTime.MinValue)
                result.StartDateTimeUtc = info.StartDateTimeUtc;
            if (info.EndDateTime != null)
                result.EndDateTime = info.EndDateTime.Value;
            if (info.EndDateTimeUtc != null)
                result.EndDateTimeUtc = info.EndDateTimeUtc.Value;
        }

        /// <summary>
        /// Equal original and current IDs mean the private vault was not edited offline, so nothing
        /// is synced. Otherwise the online ID is fetched. If it still equals the original, only the
        /// offline side changed and the content is saved without asking; if it differs, both sides
        /// changed and the user chooses.
        /// </summary>
        private static void SyncOfflinePrivateVaultChanges(OfflineRollback rollback)
        {
            if (rollback == null)
                return;

            if (CompareCacheID(rollback.PrivateVaultCacheIDOriginal, rollback.PrivateVaultCacheID))
                return;

            var privateVaultCacheID = PrivateConnectionManager.GetPrivateConnectionCacheID();

            var shouldOverride = true;

            if (!CompareCacheID(privateVaultCacheID, rollback.PrivateVaultCacheIDOriginal))
            {
                // Both offline and online were modified
                shouldOverride = UIManager.ShowYesNoQuestionMessage(MsgResources.YouHavePrivateVaultChangesInBothOfflineAndOnlineWouldYouLikeToOverrideYourOnlineChangesWithTheOfflineChanges) == DialogResult.Yes;
            }

            // Declining leaves the online content as it is.
            if (shouldOverride)
                PrivateConnectionManager.SaveConnectionContent(rollback.PrivateConnections);
        }

        /// <summary>
        /// Same three-way check as the private vault, using hashes. Offline against original
        /// decides whether an offline edit exists, and the hash of the current user's online
        /// overrides against the original decides whether to ask. Example: original 10, offline 20
        /// and online 10 overrides without a prompt; online 30 prompts.
        /// </summary>
        private static void SyncOfflineUserOverrideChanges(OfflineRollback rollback)
        {
            if (!CompareCacheID(rollback.UserOverridesHashOriginal, rollback.UserOverridesHash))
            {
                var currenUser = rollback.Engine.DataSource.Security.GetUser();
                var content = rollback.Engine.DataSource.Security.GetUser(currenUser.UserSecurity.ID)?.UserAccount.ConnectionOverrides;

                var hash = string.IsNullOrEmpty(content) ? null : content.GetHashCode32().ToString();
                var shouldOverride = true;

                if (!CompareCacheID(hash, rollback.UserOverridesHashOriginal))
                {
                    // Both offline and online were modified
                    shouldOverride = UIManager.ShowYesNoQuestionMessage(MsgResources.YouHaveUserOverridesChangesInBothOfflineAndOnlineWouldYouLikeToOverrideYourOnlineChangesWithTheOfflineChanges) == DialogResult.Yes;
                }

                // Whichever content wins becomes the saver string. Keeping offline also sets the
                // engine's original hash to the offline hash and saves online. Keeping online
                // replaces the engine's content and both hashes with the online values.
                ConnectionOverrideManager.ConnectionUserOverridesSaverString = shouldOverride ? rollback.UserOverrides : content;

                if (shouldOverride)
                {
                    rollback.OfflineEngine.SetUserOverrides(rollback.UserOverrides, rollback.UserOverridesHash, rollback.UserOverridesHash);
                    rollback.Engine.DataSource.SaveConnectionOverrides(ConnectionOverrideManager.ConnectionUserOverridesSaverString);
                }
                else
                    rollback.OfflineEngine.SetUserOverrides(content, hash, hash);
            }
        }

        /// <summary>
        /// Writes one group of queued actions. ProcessQueue groups them by data source ID, so the
        /// first action's data source is used for all of them.
        /// </summary>
        private static void SyncToOfflineFile(IEnumerable<OfflineActionSync> actions)
        {
            if (actions == null)
                return;

            using (var sw = DebugStopwatchManager.Create("Sync to Offline"))
            {
                actions = actions.ToArray();

                // Sanitize actions
                var dataSource = actions.First().DataSource;
                var engine = dataSource.OfflineEngine;
                engine.Initialize(false);
                
                var newConnections = actions.SelectMany(t => t.Connections).ToList();
                // Connections flagged for delete are removed, except PowerShell ones, which are
                // added like all the others in a single Add call.
                var deletedConnections = newConnections.Where(c => c.IntelligentCacheAction == IntelligentCacheAction.Delete && c.ConnectionType != ConnectionType.PowerShell).ToList();
                var addedConnections =  newConnections.Except(deletedConnections).ToList();

                try
                {
                    engine.BeginBatch();

                    deletedConnections.ForEach(c => engine.Remove(c));
                    engine.Add(addedConnections);
                }
                finally
                {
                    // EndBatch and SaveConnections run in finally, so the batch closes and a save
                    // is attempted even when a remove or add throws.
                    engine.EndBatch();
                    engine.SaveConnections();
                }

                BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Add: {addedConnections.Count} Remove: {deletedConnections.Count}"), ProfilerLevel.Source);
                sw.Count = addedConnections.Count;

                // The queued connections, which came from Copy in Merge, are disposed once
                // written.
                newConnections.ForEach(c => c.Dispose());
            }
        }

        /// <summary>
        /// Rebuilds the closed-session info from a record. HandleException is set to false, as in
        /// the other ToLog builders.
        /// </summary>
        private static LogConnectionClosedInfo ToLogConnectionClosedInfo(OfflineData offlineData)
        {
            var logConnectionClosedInfo = new LogConnectionClosedInfo(offlineData.ResultID, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Connection, offlineData.ClosePrompt, false, offlineData.ActiveTime);
            SyncDates(offlineData, logConnectionClosedInfo);

            if (offlineData.ActiveTime != null)
                logConnectionClosedInfo.ActiveTime = offlineData.ActiveTime.Value;

            logConnectionClosedInfo.HandleException = false;

            return logConnectionClosedInfo;
        }

        private static LogConnectionOpenedInfo ToLogConnectionOpenedInfo(OfflineData offlineData)
        {
            // A missing connection gives an empty host user name instead of an exception.
            var logConnectionOpenedInfo = new LogConnectionOpenedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Message, offlineData.Connection == null ? string.Empty : offlineData.Connection.HostUserName, offlineData.ResultIDAsGuid, "");

            if (!string.IsNullOrEmpty(offlineData.Prompt))
                logConnectionOpenedInfo.Prompt = offlineData.Prompt;

            SyncDates(offlineData, logConnectionOpenedInfo);
            logConnectionOpenedInfo.HandleException = false;

            return logConnectionOpenedInfo;
        }

        private static LogMacroScriptToolExecutionInfo ToLogMacroScriptToolExecutionInfo(OfflineData offlineData)
        {
            var logMacroScriptToolExecutionInfo = new LogMacroScriptToolExecutionInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Message, offlineData.Comment);
            SyncDates(offlineData, logMacroScriptToolExecutionInfo);
            logMacroScriptToolExecutionInfo.HandleException = false;

            return logMacroScriptToolExecutionInfo;
        }

        private static LogVPNClosedInfo ToLogVPNClosedInfo(OfflineData offlineData)
        {
            var logVpnClosedInfo = new LogVPNClosedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID);
            SyncDates(offlineData, logVpnClosedInfo);
            logVpnClosedInfo.HandleException = false;
            return logVpnClosedInfo;
        }

        private static LogVPNOpenedInfo ToLogVPNOpenedInfo(OfflineData offlineData)
        {
            var logVpnOpenedInfo = new LogVPNOpenedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID);
            SyncDates(offlineData, logVpnOpenedInfo);
            logVpnOpenedInfo.HandleException = false;

            return logVpnOpenedInfo;
        }

        private static OfflineData ToOfflineData(LogCredentialsSentToPluginInfo info)
        {
            return ToOfflineDataItem(info, LogConnectionInfoType.CredentialsSentToPlugin);
        }

        private static OfflineData ToOfflineData(LogVPNOpenedInfo info)
        {
            return ToOfflineDataItem(info, LogConnectionInfoType.VpnOpened);
        }

        private static OfflineData ToOfflineData(LogMacroScriptToolExecutionInfo info)
        {
            return ToOfflineDataItem(info, LogConnectionInfoType.MacroScriptToolExecution);
        }

        private static OfflineData ToOfflineData(LogConnectionInfoType logConnectionInfoType, Connection connection, string dataSourceID, string message)
        {
            return ToOfflineDataItem(new LogConnectionInfo(connection, dataSourceID, message), logConnectionInfoType);
        }

        private static OfflineData ToOfflineData(LogVPNClosedInfo info)
        {
            return ToOfflineDataItem(info, LogConnectionInfoType.VpnClosed);
        }

        /// <summary>
        /// Adds the opened-session fields on top of the common ones. A missing ResultID stays null;
        /// otherwise its string form is stored.
        /// </summary>
        private static OfflineData ToOfflineData(LogConnectionOpenedInfo info)
        {
            var logConnectionInfoType = LogConnectionInfoType.Opened;
            var offlineData = ToOfflineDataItem(info, logConnectionInfoType);
            if (offlineData == null)
                return null;
            offlineData.IsEmbedded = info.IsEmbedded;
            offlineData.OpenConnectionMode = info.OpenConnectionMode;
            offlineData.Prompt = info.Prompt;
            offlineData.ResultID = !info.ResultID.HasValue
                ? null
                : info.ResultID.GetValueOrDefault().ToString();
            offlineData.SupportClose = info.SupportClose;
            return offlineData;
        }

        /// <summary>
        /// Copies the start dates and turns null end dates into DateTime.MinValue, which SyncDates
        /// treats as unset on replay.
        /// </summary>
        private static OfflineData ToOfflineData(LogConnectionClosedInfo info)
        {
            var logConnectionInfoType = LogConnectionInfoType.Closed;
            var offlineData = ToOfflineDataItem(info, logConnectionInfoType);
            if (offlineData == null)
                return null;
            offlineData.ActiveTime = info.ActiveTime;
            offlineData.CloseMode = info.CloseMode;
            offlineData.ClosePrompt = info.ClosePrompt;
            offlineData.ResultID = info.ResultID;
            offlineData.StartDateTime = info.StartDateTime;
            offlineData.StartDateTimeUtc = info.StartDateTimeUtc;
            offlineData.EndDateTime = info.EndDateTime.GetValueOrDefault();
            offlineData.EndDateTimeUtc = info.EndDateTimeUtc.GetValueOrDefault();
            return offlineData;
        }

        /// <summary>
        /// Common part of every record: the connection ID as text when a connection exists, the
        /// dates, message, comment, and data source and repository IDs.
        /// </summary>
        private static OfflineData ToOfflineDataItem(LogConnectionInfo info, LogConnectionInfoType logConnectionInfoType)
        {
            if (info == null)
                return null;

            var result = new OfflineData(logConnectionInfoType);

            if (info.Connection != null)
                result.ConnectionID = info.Connection.ID.ToString();

            SyncDates(info, result);
            result.Message = info.Message;
            result.Comment = info.Comment;
            result.DataSourceID = info.DataSourceID;
            result.RepositoryID = info.RepositoryID;
            return result;
        }

        /// <summary>
        /// An empty cache ID is stored as Guid.Empty. A non-empty one must be a valid GUID string,
        /// or the Guid constructor throws.
        /// </summary>
        private static void UpdateOffline(BaseConnectionDataSource dataSource, string connectionCacheID, byte[] connectionCacheVersion, DateTime expiration)
        {
            if (dataSource == null)
                return;

            BaseOfflineEngine engine = dataSource.OfflineEngine;

            engine.Initialize(false);
            engine.Version = connectionCacheVersion;
            engine.CacheID = string.IsNullOrEmpty(connectionCacheID) ? Guid.Empty : new Guid(connectionCacheID);
            engine.UpdateOffline(expiration);
        }

        /// <summary>
        /// Switches a data source to offline mode after security, password and two-factor checks.
        /// IsGoingOffline blocks re-entry and is cleared in the outer finally. The inner finally
        /// marks the connection service ready and, unless a check turned refresh off, refreshes
        /// repositories and views through ThreadManager.Invoke.
        /// </summary>
        public static void GoOffline(BaseConnectionDataSource dataSource, bool refresh = true)
        {
            if (dataSource == null)
                return;

            if (IsGoingOffline)
                return;

            IsGoingOffline = true;

            try
            {
                if (AllowOffline(dataSource, OfflineMode.All) == false)
                    return;

                try
                {
                    // GoOnline sets IsGoingOnline during its sync, so a failure there ends up here
                    // and simply marks the data source offline again.
                    if (dataSource.IsGoingOnline)
                    {
                        // We are getting error while syncing changes. Just let go offline out of sync.
                        dataSource.IsOffline = true;
                        dataSource.IsGoingOnline = false;
                        refresh = true;
                        return;
                    }

                    // The result of LoadSecurity is not checked here; the password validation
                    // below reads the stored security info again.
                    LoadSecurity(dataSource);

                    var errorCount = 0;
                    TwoFactorInfo serverInfo;

                    // Prompt for Offline Password if necessary
                    if (OptionService.Options.OfflineSecurity == OfflineSecurity.Password && OptionService.Options.PromptForOfflineAccess)
                    {
                        // Up to three attempts: a cancel returns at once and a match breaks out.
                        // Example: wrong then right leaves errorCount at 1 and continues; three
                        // wrong entries reach 3 and disconnect.
                        do
                        {
                            if (!ShowOfflinePassword(out var password))
                            {
                                // User cancels the offline password prompt
                                return;
                            }

                            if (CompareAndMigrateOfflinePassword(password))
                                break;

                            errorCount++;

                        } while (errorCount < 3);

                        if (errorCount == 3)
                        {
                            // User failed to 3 password attempt in a row.
                            GoDisconnected();
                            return;
                        }
                    }

                    ConnectionService.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);

                    // A security provider that validates offline passwords can refuse the stored
                    // info. That counts as a user cancel and turns off the refresh.
                    if (dataSource.Security.IsOfflinePasswordValidationSupported && !dataSource.Security.ValidateOfflinePassword(InternalLoadSecurity(dataSource)))
                    {
                        dataSource.UserCancelled = true;
                        refresh = false;
                        return;
                    }
                    
                    serverInfo = dataSource.GetResolvedTwoFactorInfo();

                    // By default, Prompt for server 2fa. But user may overrided server value.
                    if (ConnectionService.DataSourceSettings.PromptForTwoFactorBeforeGoingOffline)
                    {
                        // With the prompt setting on, a null server answer cancels outright, and
                        // any required two-factor type must be answered by the prompt. A server
                        // answer of None goes ahead without a prompt.
                        if (serverInfo == null || serverInfo.AuthenticationType != TwoFactorAuthenticationType.None)
                        {
                            if (serverInfo == null || !dataSource.PromptForTwoFactorBeforeGoingOffline())
                            {
                                dataSource.UserCancelled = true;
                                refresh = false;
                                return;
                            }
                        }
                    }

                    // The data source is marked offline and ready before its offline handler
                    // switches over. A later time-based access refusal therefore leaves it
                    // offline, with UserCancelled set.
                    dataSource.IsOffline = true;
                    dataSource.IsReady = true;

                    dataSource.Offline.GoOffline();

                    if (!SecurityManager.VerifyUserTimeBasedAccess(GetOfflineEngine(dataSource).User))
                    {
                        UIService.ShowMessage(MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator);
                        dataSource.UserCancelled = true;
                        return;
                    }

                    SecurityManager.TimeBasedAccessTimer.Start();

                    // Either auto-lock setting set to True logs off a logged-in user right after
                    // going offline.
                    if (dataSource.Engine.DataSourceSettings.AutoLockOnGoOffline == DefaultBoolean.True || dataSource.Engine.DataSourceSettings.AutoLockGoOfflineIfAvailable == DefaultBoolean.True)
                    {
                        if (DataSourceService.DataSource.IsLogged)
                            ConnectionService.Logoff();
                    }
                }
                finally
                {
                    ConnectionService.IsReady = true;

                    if (refresh)
                    {
                        ThreadManager.Invoke(() =>
                        {
                            RepositoryManager.Refresh(false);
                            UIService.FrmMain.RefreshDataSources();

                            UIService.FrmMain.RefreshView(false);
                        });
                    }

                    UpdateControlState();
                }
            }
            finally
            {
                IsGoingOffline = false;
            }
        }

        /// <summary>
        /// Returns early when already online, or when the data source cannot be reached, showing an
        /// error in that case. Otherwise it marks the data source and its engine's data source
        /// online, syncs the public and private vault edits and reloads the views. IsGoingOnline is
        /// cleared in finally.
        /// </summary>
        public static void GoOnline(BaseConnectionDataSource dataSource = null)
        {
            if (dataSource == null)
                dataSource = ConnectionManager.DataSource;

            if (dataSource == null)
                return;

            // We are already online
            if (!dataSource.IsOffline)
                return;

            if (!DataSourceService.IsDataSourceOnline(dataSource))
            {
                UIService.ShowErrorMessage(MsgResources.TheDataSourceIsOffline);

                return;
            }

            try
            {
                dataSource.IsGoingOnline = true;
                dataSource.UserCancelled = false;

                dataSource.OfflineEngine.DataSource.IsOffline = false;

                dataSource.Offline.GoOnline();

                SyncOfflineChanges(GetOfflineEdits(dataSource.Engine));

                UIService.FrmMain.LoadAllConnectionView();
                UIService.FrmMain.RefreshDataSources();
            }
            finally
            {
                dataSource.IsGoingOnline = false;
                UpdateControlState();
            }
        }

        /// <summary>
        /// Increment an in memory value to identity the current modifications and save them to the offline file
        /// Save the content of the offline data source settings
        /// </summary>
        /// <param name="dataSource"></param>
        public static void Save(BaseConnectionDataSource dataSource)
        {
            // Queues DoSave on the thread pool and returns at once. Exceptions are logged
            // silently, so callers see no error.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object item)
            {
                try
                {
                    DoSave(item);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }, dataSource);
        }

        /// <summary>
        /// Returns false only when the user cancels the changes dialog; every other completed path
        /// returns true. A user cancel raised during the sync clears offline data and is rethrown.
        /// </summary>
        public static bool SyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline = false)
        {
            if (IsSyncingChanges)
                return true;

            if (changes == null)
                changes = new List<OfflineChange>();

            // Changes are grouped per offline engine, and each group is keyed by a new
            // OfflineRollback built from that engine. RevertChanges later restores from these
            // keys.
            var changesByEngine = changes.GroupBy(c => c.OfflineEngine, d => d).ToDictionary(d => new OfflineRollback(d.Key), i =>  i.ToList());

            // We expect there to be one and only one engine per public and one engine per private vault
            var rollback = changesByEngine.Keys.FirstOrDefault(k => k.OfflineEngine.DataSource.PrivateVaultMode == false);
            // With no public-engine changes, the rollback is built from the current engine, so
            // user override and private vault syncing can still run.
            var mainEngine = rollback?.OfflineEngine ?? CurrentOfflineEngine;

            if (rollback == null)
                rollback = new OfflineRollback(mainEngine);

            // Without Edit rights the offline changes are not replayed, and only the views are
            // refreshed. A user cancel during that refresh keeps the data source offline instead
            // of failing.
            if (!AllowOfflineEdit)
            {
                if (UIManager.FrmMain == null)
                    return true;

                try
                {
                    UIService.FrmMain.RefreshDataSources();
                    UIService.FrmMain.RefreshView(true);
                }
                catch (Exception ex)
                {
                    if (!ex.IsException<UserCancelConnectionException>())
                        throw;

                    ConnectionManager.IsReady = true;
                    mainEngine.DataSource.IsOffline = true;
                    UIManager.FrmMain.RefreshDataSources();
                    UIManager.FrmMain.RefreshView(false);
                    return true;
                }

                return true;
            }

            IsSyncingChanges = true;
            var refreshAtEnd = true;
            var result = true;

            try
            {
                foreach (var data in changesByEngine)
                {
                    var engine = data.Key.Engine;
                    
                    if (engine == null) continue;
                    if (!showGoOffline)
                        ConnectionManager.RefreshConnections(engine);

                    // Refreshing connections can send the data source back offline; in that case
                    // the sync stops and reports true.
                    if (IsOffline)
                        return true;

                    var onlineConnections = engine.Connections;
                    if (onlineConnections.IsNullOrEmpty())
                    {
                        ConnectionManager.RefreshConnections(engine);
                        onlineConnections = engine.Connections;
                    }

                    // Each change gets its live counterpart by connection ID, or null when the
                    // connection no longer exists online.
                    if (!changes.IsNullOrEmpty())
                        changes.Where(c => c.Offline != null && c.Engine == engine).ForEach(c => c.Live = onlineConnections.FirstOrDefault(l => l.ID == c.Offline.ID));
                }

                // Ask user for connections to update
                if (changes.Count != 0)
                {
                    // A cancelled dialog either retries going offline, throwing
                    // UserCancelConnectionException if that fails, or just marks the data source
                    // offline. Every engine is then reverted and false is returned.
                    if (!ShowOfflineChanges(changes, showGoOffline))
                    {
                        // User clicks cancel do not continue.
                        if (showGoOffline)
                        {
                            GoOffline(mainEngine.DataSource);
                            if (IsOffline == false)
                                throw new UserCancelConnectionException();
                        }
                        else
                        {
                            mainEngine.DataSource.IsOffline = true;
                        }

                        changesByEngine.ForEach(g => RevertChanges(g.Key, g.Value));
                        return false;
                    }

                    // result becomes false once the user confirms. This makes the finally block
                    // refresh through ActionService instead of the main form's view refresh.
                    result = false;
                    var errorCount = 0;

                    // Rejects run before accepts for each engine, and errors from both are summed
                    // into one message.
                    changesByEngine.ForEach(g =>
                    {
                        errorCount += ProcessRejects(g.Key, g.Value);
                        errorCount += ProcessAccepts(g.Key, g.Value);
                    });

                    if (errorCount > 0)
                    {
                        UIManager.ShowErrorMessage(string.Format(MsgResources.XOfflineEditsFailedToSyncViewTheApplicationLogForMoreInformation, errorCount));
                    }
                }

                // User override and private vault syncing happen only when the full offline mode
                // is allowed.
                if (AllowOffline(mainEngine.DataSource, OfflineMode.All) == false)
                    return true;

                SyncOfflineUserOverrideChanges(rollback);
                SyncOfflinePrivateVaultChanges(rollback);

                // The data source takes over each engine's version and cache ID, so its cache
                // identity matches the offline files after the sync. A null version or an empty ID
                // leaves the current value.
                changesByEngine.ForEach(data =>
                {
                    BaseOfflineEngine offlineEngine = data.Key.OfflineEngine;
                    if (offlineEngine.Version != null)
                        offlineEngine.DataSource.ConnectionCacheVersion = offlineEngine.Version;

                    if (offlineEngine.CacheID != Guid.Empty)
                        offlineEngine.DataSource.ConnectionCacheID = offlineEngine.CacheID.ToString();
                });

                return true;
            }
            catch (Exception ex)
            {
                // A user cancel clears offline data for the current data source and suppresses the
                // end refresh before it is rethrown. Other exceptions pass through unchanged.
                if (!ex.IsException<UserCancelConnectionException>())
                    throw;

                Clear();
                refreshAtEnd = false;
                throw;
            }
            finally
            {
                // IsSyncingChanges is cleared last, after the views refresh.
                if (UIManager.FrmMain != null)
                {
                    UIManager.FrmMain.RefreshDataSources();

                    if (refreshAtEnd)
                    {
                        changesByEngine.ForEach(g => ConnectionManager.RefreshConnections(g.Key.Engine));
                        RefreshView(result);
                    }
                }

                IsSyncingChanges = false;
            }
        }

        private static Connection[] GetConnections()
        {
            return ConnectionManager.Connections;
        }

        /// <summary>
        /// Binary maps to OpenMCDFOfflineEngine, OpenMcdf and any unlisted value map to the v2
        /// engine, and Sqlite maps to the SQLite engine.
        /// </summary>
        private static BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource, OfflineEngineType engineType)
        {
            switch (engineType)
            {
                case OfflineEngineType.Binary:
                    return new OpenMCDFOfflineEngine(dataSource);

                case OfflineEngineType.OpenMcdf:
                    return new OpenMCDFv2OfflineEngine(dataSource);

                case OfflineEngineType.Sqlite:
                    return new SqLiteOfflineEngine(dataSource);
                default:
                    return new OpenMCDFv2OfflineEngine(dataSource);
            }
        }

        /// <summary>
        /// Receives the result from SyncOfflineChanges. True means nothing was replayed or the
        /// dialog was cancelled, and it refreshes the main view. False reloads connections through
        /// ActionService.
        /// </summary>
        private static void RefreshView(bool canceledSync)
        {
            if (canceledSync)
                UIService.FrmMain.RefreshView(true);
            else
            {
                ActionService.RefreshConnections(false, false, true, false);
            }
        }

        private static void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource)
        {
            UIService.ShowDiagnoseMCDFOfflineCache(dataSource);
        }

        private static void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache)
        {
            UIService.ShowDiagnoseSQLiteOfflineCache(dataSource, cache);
        }

        private static bool ShowOfflineChanges(List<OfflineChange> changes, bool showGoOffline)
        {
            return UIService.ShowSyncOfflineChanges(changes, showGoOffline);
        }

        /// <summary>
        /// A cancelled prompt yields false with a null password; otherwise the entered text is
        /// turned into a secure string.
        /// </summary>
        private static bool ShowOfflinePassword(out SecureString password)
        {
            var result = UIService.ShowOfflinePassword(string.Empty);

            if (result.Canceled)
            {
                password = null;
                return false;
            }

            password = StringUtils.ToSecureString(result.Password);
            return true;
        }

        private static void UpdateControlState()
        {
        }
    }
}
