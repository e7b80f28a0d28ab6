using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using EventArgs = System.EventArgs;
using System.Diagnostics;
using System.Text;
using System.Windows;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.Analytics;
using RemoteDesktopManager.AddOn;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using LogManager = Daldevel.RemoteDesktopManager.Managers.LogManager;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;
using ConnectionEngine = Daldevel.RemoteDesktopManager.Managers.ConnectionEngine;
using OpenConnectionParameter = Daldevel.RemoteDesktopManager.Business.OpenConnectionParameter;
using Daldevel.RemoteDesktopManager.Forms;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading;
using System.Timers;
using System.Xml.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    static public partial class ConnectionManager
    {
        /// <summary>
        /// Backing field of the DataSource property. It stays null until the first read picks the
        /// default data source or the setter assigns one.
        /// </summary>
        static private Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource currentDataSource = null;
        /// <summary>
        /// ID of the data source last reported to analytics by RefreshConnections. The data source
        /// event is sent only when a ready load finds a different ID here, so repeated refreshes of
        /// one data source report it once.
        /// </summary>
        static private Guid currentDataSourceID = Guid.Empty;

        /// <summary>
        /// True only while LoadConnections runs its guarded body. The finally block resets it, so
        /// an early return or an exception cannot leave it set.
        /// </summary>
        public static bool Loading { get; private set; }

        /// <summary>
        /// Assigns a fresh random GUID so that IsLoadedDataSource is false for any data source
        /// afterwards. The next LoadConnections then treats its data source as a reload, clearing
        /// its settings and resetting the engine.
        /// </summary>
        public static void ClearLoadedDataSource()
        {
            LoadedDataSourceID = Guid.NewGuid();
        }

        /// <summary>
        /// Loads or refreshes the entries of dataSource into its engine and returns whether the
        /// caller should rebuild its views. The try block chooses the source (prompted offline
        /// mode, the offline cache, the data source itself, or nothing when the data is unchanged).
        /// The finally block always runs the rest: it combines IsReady, rebuilds the filtered list,
        /// synchronises offline edits, reloads favourites and restarts the refresh timer. Early
        /// returns still go through that finally block.
        /// </summary>
        public static bool LoadConnections(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource dataSource)
        {
            ConnectionEngine engine = dataSource.Engine;
            // Only decides the text of the debug output below; loading behaves the same for any
            // engine.
            bool isUIEngine = engine == EngineCurrencyManager.CurrentUIEngine;
            if (isUIEngine)
            {
                LogManager.LogDebug(ProfileService.CLEAR, DebugLevel.Debug);
            }

            // The stopwatch scope covers the whole load, including the finally block, so the
            // logged time includes filtering and offline synchronisation.
            using (DebugStopwatchManager.Create($@"LoadConnections [{(isUIEngine ? "UI - " : string.Empty)}{dataSource.TypeName} : {dataSource}]{GetArchitectureText()}"))
            {
                // The timer is stopped for the duration of the load so a tick cannot refresh the
                // view halfway. It is started again at the end only when the load leaves the
                // manager ready.
                refreshTimer.Enabled = false;
                // Filled only when the data is reloaded or has changed. SyncOfflineEdits in the
                // finally block skips a null list, so the other paths synchronise nothing.
                List<OfflineChange> offlineEdits = null;
                bool reload = false;
                bool editsSynchroned = false;
                Loading = true;

                try
                {
                    // A reload means the data source differs from the one recorded by the last
                    // ready load. Example: after a switch from data source A to B,
                    // LoadedDataSourceID still holds A's ID, so reload is true for B.
                    reload = !IsLoadedDataSource(dataSource);

                    if (reload)
                    {
                        // Settings of the previous data source must not leak into the new one.
                        // They are fetched again later, from the offline store or from the data
                        // source.
                        engine.ClearDataSourceSettings();
                    }

                    // When the user accepts offline mode at the prompt, the load stops here. The
                    // finally block still runs and filters whatever the engine already holds.
                    if (CheckPromptForOfflineMode(engine))
                        return reload;

                    // Already offline: the data source is not contacted at all in this branch.
                    if (OfflineManager.IsOffline)
                    {
                        // A full offline load runs when the engine is empty, or when the data
                        // source changed after the first load. Otherwise the entries in memory are
                        // kept and only handed to the offline layer.
                        if (engine.InternalConnectionList.Count == 0 || (!firstLoad && reload))
                        {
                            engine.Reset(true, true, true);
                            // Clears the loaded marker before loading from the cache. The finally
                            // block sets it again if the manager ends up ready.
                            ClearLoadedDataSource();
                            return LoadConnectionsFromOffline(engine, true);
                        }

                        dataSource.Offline.PrepareConnections(engine.InternalConnectionList.List);

                        return false;
                    }

                    DoStartupDelay();

                    // A full engine reset happens on a reload, when the data source cannot do
                    // intelligent caching, or when its cache version equals MinVersion.
                    // HasSecurityChanged sets that version on an earlier pass, so a security
                    // change forces the reset on the next load as well.
                    if (reload || !dataSource.SupportIntelligentCaching || dataSource.VersionEqual(BaseConnectionDataSource.MinVersion))
                    {
                        engine.Reset(true, true, true);

                        // Synchronisers are cleared for normal data sources only; the private
                        // vault keeps them.
                        if (!dataSource.PrivateVaultMode)
                        {
                            SyncTypeManager.Clear();
                        }
                    }

                    // Starts true; it becomes false only when neither a reload nor changed data is
                    // found. Overrides that changed turn it back on.
                    var forceFullRefresh = true;

                    // An enterprise data source opened without the enterprise edition is emptied
                    // and not loaded. The method still returns true, so the caller refreshes to
                    // show the empty state.
                    if (dataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition)
                    {
                        engine.Reset(true, true, true);
                    }
                    else
                    {
                        // Evaluated before the offline and cancel checks on purpose: its side
                        // effect (setting the cache version to MinVersion) must happen even if the
                        // method returns early below.
                        var hasSecurityChanged = HasSecurityChanged(dataSource);

                        // A data source that reports itself offline is served from the offline
                        // cache. True asks the caller to refresh.
                        if (dataSource.IsOffline)
                        {
                            LoadConnectionsFromOffline(engine, true);
                            return true;
                        }

                        if (dataSource.UserCancelled)
                        {
                            return false;
                        }

                        // After cache version checking if security cache is dirty we need to reload connection
                        var nonCachedData = HasChanged(dataSource) || hasSecurityChanged;

                        LogManager.LogDebug(DebugStopwatchManager.IndentMessage($@"reload: {reload} hasSecurityChanged: {hasSecurityChanged} hasChanged: {nonCachedData}"), DebugLevel.Debug);

                        // Only in this case is anything fetched; otherwise the engine keeps its
                        // current entries.
                        if (reload || nonCachedData)
                        {
                            offlineEdits = GetOfflineEdits(engine);
                            // True when there are pending offline edits. They are applied after
                            // the list is rebuilt, and the return value then forces a refresh even
                            // if nothing else changed.
                            editsSynchroned = !ArrayUtils.IsNullOrEmpty(offlineEdits);

                            // On an advanced data source whose security changed, with clearing on
                            // load enabled, the user security context (outside private vault
                            // mode), the offline store and the engine are wiped. Nothing cached
                            // under the old permissions remains visible.
                            if (hasSecurityChanged && dataSource.IsAdvancedDataSource)
                            {
                                if (dataSource.Offline.ClearOfflineOnLoad)
                                {
                                    if (!dataSource.PrivateVaultMode)
                                    {
                                        SecurityManager.ResetUserSecurityContextAndCaches();
                                    }

                                    OfflineManager.Reset(dataSource);
                                    engine.Reset(true, true, true);
                                }
                            }
                            
                            // The wait dialog appears only on the first load and for data source
                            // types other than MongoDB and MDB. The returned flag makes sure the
                            // finally below hides only a dialog that was shown.
                            var firstLoadWaitInProgress = ShowFirstLoadWaitInProgress();

                            try
                            {
                                // With unchanged security, the offline cache is shown first and
                                // the data source is queried afterwards. With changed security the
                                // cache is skipped, because it was built under the old
                                // permissions.
                                if (!hasSecurityChanged)
                                {
                                    // Offline security loaded but the settings were refused (for
                                    // example a version or client restriction). The manager is
                                    // marked not ready and the load stops.
                                    if (OfflineManager.LoadSecurity(dataSource) && !ProcessDataSourceSettings(engine))
                                    {
                                        IsReady = false;
                                        return reload;
                                    }

                                    // False here means the cache has no root entry. The caches,
                                    // the security context and the offline store are reset, and
                                    // nonCachedData is forced so the next call fetches everything.
                                    if (!LoadConnectionsFromOffline(engine))
                                    {
                                        nonCachedData = true;
                                        dataSource.ResetConnectionCache();
                                        SecurityManager.ResetUserSecurityContextAndCaches();
                                        OfflineManager.Reset(dataSource);
                                    }
                                }

                                LoadConnectionsLogDebug(dataSource);

                                // nonCachedData becomes its hasChanged argument: true fetches
                                // entries, false only validates and re-applies settings.
                                LoadConnectionsFromDataSource(engine, nonCachedData);
                            }
                            finally
                            {
                                if (firstLoadWaitInProgress)
                                {
                                    UIService.HideWaitProgress();
                                }
                            }
                        }
                        else
                        {
                            // Nothing changed, so the entries in memory stay as they are and the
                            // caller does not need a full refresh.
                            forceFullRefresh = false;
                        }

                        // Changed connection overrides alter how entries look, so they force a
                        // refresh even when the entries themselves are unchanged.
                        if (LoadConnectionOverrides(dataSource))
                        {
                            forceFullRefresh = true;
                        }
                    }

                    return forceFullRefresh || editsSynchroned;
                }
                catch (Exception ex)
                {
                    // HandleLoadError decides whether the error was handled (for example shown to
                    // the user). Unhandled errors are logged and the method reports no refresh.
                    if (!DataSource.HandleLoadError(ex))
                    {
                        LogManager.HandleException(ex);
                        return false;
                    }
                    else
                    {
                        // A cancelled login clears IsReady unless the data source still reports a
                        // logged user.
                        IsReady &= !dataSource.UserCancelled || dataSource.IsLogged;
                        // Asks for a refresh when the data source changed, when the load failed,
                        // or when the failure ended in offline mode, so the view never shows stale
                        // entries.
                        return reload || !IsReady || OfflineManager.IsOffline;
                    }
                }
                finally
                {
                    Loading = false;
                    // IsReady can only stay true here; it is cleared when the data source is not
                    // ready or the user cancelled without being logged in.
                    IsReady &= dataSource.IsReady && (!dataSource.UserCancelled || dataSource.IsLogged);

                    if (IsReady)
                    {
                        // Recording the ID is what makes the next call for the same data source a
                        // refresh instead of a reload. A load that is not ready leaves the
                        // previous value, so the next attempt is again a reload.
                        LoadedDataSourceID = dataSource.ID;
                    }

                    RepositoryManager.InvokeRepositoryChanged(RepositoryManager.Repository);
                    UIService.FrmMain?.RefreshRepositories();

                    // The root master password check is skipped when the engine is on the none
                    // repository.
                    if (!string.Equals(engine.RepositoryID, RepositoryManager.NoneRepositoryID.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        RepositoryManager.CheckRootMasterPassword(dataSource);
                    }

                    // The list is rebuilt on every pass, including the early returns: protected
                    // groups are injected, security groups, roles and data source filters are
                    // applied, and the protected groups are extracted again. The same order
                    // appears in DoMergeConnections.
                    if (engine.InternalConnectionList != null)
                    {
                        // InjectProtectedGroups returns an array copy of the engine list (or the
                        // data source's injected version of it), so the Reset below does not
                        // disturb the input being filtered.
                        var connections = InjectProtectedGroups(dataSource, engine);
                        Connection[] filteredConnections = FilterSecurity(dataSource, connections, OfflineManager.IsOffline);
                        filteredConnections = SecurityRoleManager.FilterSecurity(filteredConnections);
                        filteredConnections = ApplyDataSourceFilters(dataSource, filteredConnections);

                        ExtractProtectedGroups(dataSource, connections, filteredConnections);

                        // After this Reset the engine list is refilled from the filtered array
                        // only; a null or empty result adds nothing.
                        engine.Reset(false, false, false);
                        if (!ArrayUtils.IsNullOrEmpty(filteredConnections))
                        {
                            engine.InternalConnectionList.AddRange(filteredConnections);
                        }

                        // Synchronisers are recomputed from the final filtered list.
                        SyncTypeManager.SetSynchronizers(engine.InternalConnectionList.List);
                    }

                    // Applies pending offline edits only when the manager is ready; a user cancel
                    // during synchronisation resets the engine and marks a reload.
                    SyncOfflineEdits(offlineEdits);

                    //Load favorites folders
                    FavoriteManager.LoadFolders(dataSource);

                    //Resort connection (if we reload, we want to maintain sorting order)
                    ReSortConnections();
                    
                    SecurityManager.ApplyDataSourceSettings(engine);
                    // From here on, startup delay, first-load wait dialog and the first-load
                    // exception in the offline branch no longer apply.
                    firstLoad = false;

                    if (IsReady)
                    {
                        // Offline data processing and the auto-refresh timer both run only after a
                        // ready load.
                        OfflineManager.ProcessOfflineData();
                        StartRefreshTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the engine's settings with the copy kept in the offline store. A null engine is
        /// ignored.
        /// </summary>
        public static void LoadDataSourceSettingsFromOffline(ConnectionEngine engine)
        {
            if (engine == null)
                return;

            engine.DataSourceSettings = OfflineManager.GetDataSourceSettings(engine);
        }

        /// <summary>
        /// Fills the engine from the offline cache. It returns false only when there is no data
        /// source, or when a normal (non private vault) cache has no root entry; LoadConnections
        /// reacts to that false by resetting every cache. Every other outcome, including "nothing
        /// was loaded", returns true. force resets the engine first and loads even when entries are
        /// already present.
        /// </summary>
        public static bool LoadConnectionsFromOffline(ConnectionEngine engine, bool force = false)
        {
            var dataSource = engine?.DataSource;
            if (dataSource == null)
            {
                return false;
            }

            // Private vault data sources have no offline settings of their own, so theirs are left
            // untouched.
            if (!dataSource.PrivateVaultMode)
            {
                LoadDataSourceSettingsFromOffline(engine);
            }
            
            // Without force, an engine that already has entries is left as is.
            if (!force && dataSource.Engine.Connections.Any())
            {
                return true;
            }

            // No cache, no offline mode
            if (!File.Exists(OfflineManager.OfflineFileName(dataSource)) && 
                !dataSource.SupportOfflineMode)
            {
                return true;
            }

            // Offline use denied by policy or settings is not a failure; the engine is simply not
            // filled from the cache.
            if (!OfflineManager.AllowOffline(dataSource, OfflineMode.Offline, true))
            {
                return true;
            }

            using (DebugStopwatchManager.Create($"{nameof(OfflineManager)}.{nameof(LoadConnections)}"))
            {
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage($@"Offline engine: {OptionManager.Options.OfflineEngineType}"), ProfilerLevel.Performance);

                // ToList materialises the preloaded set once; it is enumerated several times
                // below.
                var connections = OfflineManager.PreloadConnections(dataSource).ToList();

                if (force)
                {
                    // The reset happens after preloading, so a preload that throws leaves the
                    // current entries in place.
                    engine.Reset(true, true, true);
                }

                if (!dataSource.PrivateVaultMode)
                {
                    var rootConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Root);
                    // A cache without a root entry has no root. false tells LoadConnections to
                    // discard the caches and fetch everything.
                    if (rootConnection == null)
                        return false;

                    // The engine gets a clone of the root, like the main list below.
                    engine.RootConnection = rootConnection.Clone(true, true);
                }

                // The root, shared templates and entries still pending creation are kept out of the
                // main list. Clones are added so the engine does not share objects with the
                // preloaded set.
                var filteredConnections = connections.Where(c => !c.SharedTemplate && c.ConnectionType != ConnectionType.Root && c.OfflineAction != OfflineAction.PendingCreate).Select(c => c.Clone(true, true)).ToArray();
                // With mergeMode true, PrepareConnectionList expands multi-group entries and
                // filters by security only while offline; online, the filtering happens later in
                // LoadConnections.
                var cloned = PrepareConnectionList(dataSource, filteredConnections, true);

                engine.InternalConnectionList.AddRange(cloned);
                engine.InternalConnectionList.Sort();
                engine.Templates.Clear();
                // Templates are replaced by the shared templates of the preloaded set. These are
                // the preloaded objects themselves, not clones.
                engine.Templates.AddRange(connections.Where(c => c.SharedTemplate));

                BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"Preloaded: {engine.InternalConnectionList.Count}"), ProfilerLevel.OfflineManager);

                if (dataSource.CachingEnabled)
                {
                    LogConnectionCacheInfo(dataSource);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Writes the cache version (as hex) and cache ID to the profiler log. It does nothing for
        /// a null data source or one without caching.
        /// </summary>
        public static void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            if (!dataSource.CachingEnabled)
            {
                return;
            }

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage("Version: 0x" + dataSource.ConnectionCacheVersion.ByteArrayToHexString()), ProfilerLevel.OfflineManager);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage("CacheID: " + dataSource.ConnectionCacheID), ProfilerLevel.OfflineManager);
        }

        /// <summary>
		/// Load data source connections
		/// </summary>
		internal static void LoadConnectionsFromDataSource(ConnectionEngine engine, bool hasChanged)
        {
            // Validates the data source, loads security and, when hasChanged is true, fetches the
            // entries and hands them to DoMergeConnections (caching) or DoSetConnections (no
            // caching); the offline store is saved at the end. IsReady is set to false first and
            // set true only after a successful fetch or when nothing needed fetching. Every early
            // return therefore leaves the manager not ready, and LoadConnections keeps it that
            // way. Some refusals throw UserSecurityConnectionException or
            // UserCancelConnectionException instead of returning.
            if (engine?.DataSource == null)
                return;

            using (DebugStopwatchManager.Create($"LoadConnectionsFromDataSource"))
            {
                IsReady = false;

                // ValidatePolicies returns false silently in most refusals (after its own
                // message), and it may throw UserCancelConnectionException when policies are
                // rejected.
                if (!ValidatePolicies(engine, hasChanged))
                    return;

                if (!LockManager.EnsureDataSourceUnlockedTwoFactor(engine.DataSource))
                    return;

                // An advanced data source cannot be opened with an expired trial. The checks in
                // this chain run in order, and the first failure stops the load.
                if (engine.DataSource.IsAdvancedDataSource && RegistrationManager.IsTrialExpired)
                {
                    UIService.ShowValidationMessage(string.Format(MsgResources.TheDataSourceXCantBeLoadedWithAnExpiredTrial, engine.DataSource.Name));
                    return;
                }
                else if (engine.DataSource.DataSourceType == DataSourceType.RdmOnline && !ValidateRDMODataSource(engine.DataSource))
                {
                    return;
                }
                else if (!engine.DataSource.Initialize())
                {
                    return;
                }

                // Schema upgrades run only after initialisation succeeded and before any security
                // query.
                if (!DataSourceManager.UpgradeDatabase(engine.DataSource))
                {
                    return;
                }

                // A security load failure is thrown rather than returned, so LoadConnections'
                // error handler reports the credentials and the user name that failed.
                if (!SecurityManager.LoadSecurity(engine.DataSource))
                    throw new UserSecurityConnectionException(string.Format(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials + "\r\n\r\n{0}", UIResources.lblUserName + ": " + SecurityManager.SecurityDataSource.CurrentLoggedUserName));

                if (!engine.SecurityProvider.Initialize(engine.DataSource, engine.SecurityProviderSettings))
                {
                    LogManager.LogDebug(MsgResources.UnableToInitializeTheSecurityProvider + "\r\n\r\n" + engine.SecurityProvider.Name, DebugLevel.Error);
                    return;
                }

                LoadConnectionsFromDataSourceLogMessages(engine);

                // A user without access sees the refusal message at most once.
                // UserAlreadyLostAccess suppresses it when already shown, the message is also
                // skipped while going online, and the flag is cleared afterwards.
                if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser()))
                {
                    if (!SecurityManager.UserAlreadyLostAccess && !engine.DataSource.IsGoingOnline)
                    {
                        UIService.ShowMessage(MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator);
                    }

                    SecurityManager.UserAlreadyLostAccess = false;

                    return;
                }

                // A data source still on the none repository moves to the first repository by name
                // when any real repository exists. The change is saved to the options and the UI
                // repositories and view are refreshed.
                if (engine.DataSource.RepositoryID == RepositoryManager.NoneRepositoryID.ToString() && RepositoryManager.Repositories.Any(x => x.ID != RepositoryManager.NoneRepositoryID))
                {
                    var firstRepo = RepositoryManager.Repositories.OrderBy(r => r.Name).First().ID;
                    var selectedDataSourceID = engine.DataSource.ID;
                    var dataSource = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == selectedDataSourceID);

                    if(dataSource != null)
                    {
                        dataSource.RepositoryID = firstRepo.ToString();
                        OptionManager.SaveOptions(true);
                        RepositoryManager.ChangeRepository(firstRepo);

                        UIService.FrmMain.RefreshRepositories();
                        UIService.RefreshView();
                    }
                }

                // The user may not see the repository the data source points to. If only the none
                // repository exists (or none at all), the data source falls back to it and
                // hasChanged forces a full fetch.
                if (!engine.DataSource.PrivateVaultMode && !RepositoryManager.HasAccessToRepository(engine.DataSource.RepositoryID))
                {
                    var repositories = RepositoryManager.Repositories;
                    if (ArrayUtils.IsNullOrEmpty(repositories) || (repositories.Length == 1 && repositories[0].ID == RepositoryManager.NoneRepositoryID))
                    {
                        engine.DataSource.RepositoryID = RepositoryManager.NoneRepositoryID.ToString();
                        hasChanged = true;
                    }
                    else
                    {
                        // Otherwise the first repository by name is chosen. The switch is queued
                        // through ThreadManager.Push and this load is aborted by the exception
                        // below, so the switch then triggers a fresh load.
                        var firstRepo = repositories.OrderBy(r => r.Name).First();
                        var repoID = firstRepo.ID;
                        var dataSourceID = engine.DataSource.ID;

                        ThreadManager.Push(() =>
                        {
                            // The lambda looks the data source up again by ID because the options
                            // list may have been replaced by the time it runs. A missing entry
                            // means nothing to switch.
                            var dataSource = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == dataSourceID);
                            if (dataSource == null)
                                return;

                            dataSource.RepositoryID = repoID.ToString();
                            OptionManager.SaveOptions(true);
                            RepositoryManager.ChangeRepository(repoID);

                            UIService.FrmMain.RefreshRepositories();
                            UIService.RefreshView();
                        }, 100);

                        throw new UserCancelConnectionException();
                    }
                }

                //Retreive connections from data source
                if (hasChanged)
                {
                    Daldevel.RemoteDesktopManager.Business.Connection[] connections;
                    using (DebugStopwatchManager.Create($"GetConnections"))
                    {
                        // A null result is checked only after the private vault and master key
                        // steps below.
                        connections = engine.DataSource.GetConnections();

                        // In case we were in error while trying to load the root node
                        engine.SetConnectionsPrivateVaultModeIfRequired();

                        if (!engine.DataSource.PrivateVaultMode)
                        {
                            // For XML data sources, the master key is resolved once per data
                            // source. When no key is stored and a password prompt is configured
                            // without a password, ChangeMasterKey asks the user. With a stored
                            // key, the password is taken from it unless prompting is configured.
                            // The XML data source object then replaces the options entry with the
                            // same ID.
                            if (engine.DataSource is BaseXmlConnectionDataSource xmlDataSource)
                            {
                                xmlDataSource.IsReady = true;
                                if (!xmlDataSource.HasPromptedForMasterKey && xmlDataSource.SupportMasterKey)
                                {
                                    if (xmlDataSource.MasterKey.IsNullOrEmpty())
                                    {
                                        if (xmlDataSource.PromptForMasterKeyPassword && string.IsNullOrWhiteSpace(xmlDataSource.MasterKeyPassword))
                                        {
                                            DataSource.HasPromptedForMasterKey = ActionService.ChangeMasterKey();
                                        }
                                    }
                                    else
                                    {
                                        if (!xmlDataSource.PromptForMasterKeyPassword)
                                            xmlDataSource.MasterKeyPassword = xmlDataSource.MasterKey.FromSecureString();
                                        DataSource.HasPromptedForMasterKey = true;
                                    }

                                    var ds = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == engine.DataSource.ID);
                                    OptionManager.Options.DataSourceList.Remove(ds);
                                    OptionManager.Options.DataSourceList.Add(xmlDataSource);
                                }
                            }
                        }

                        if (connections == null)
                        {
                            LogManager.LogDebug(MsgResources.UnableToRetrieveEntries, DebugLevel.Error);
                            return;
                        }

                        // Only a root whose offline action is None, PendingUpdate, PendingView or
                        // Update is adopted; a root with any other pending action leaves the
                        // engine's current root in place.
                        if (!engine.DataSource.PrivateVaultMode)
                        {
                            // We need to retrieve this data before we do the event connection otherwise customFields from RootConnection won't be available and the autologon condition may fail on the first load.
                            // We pass mode equal offlineMode or null(DataSourceTable)
                            var rootConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Root && (c.OfflineAction == OfflineAction.None || c.OfflineAction == OfflineAction.PendingUpdate || c.OfflineAction == OfflineAction.PendingView || c.OfflineAction == OfflineAction.Update));
                            if (rootConnection != null)
                            {
                                engine.DataSource.Engine.RootConnection = rootConnection;
                            }
                        }
                    }

                    IsReady = true;

                    // The offline user name is set once, from the logged user, and kept
                    // afterwards.
                    if (string.IsNullOrEmpty(engine.DataSource.OfflineEngine.OfflineUserName))
                    {
                        engine.DataSource.OfflineEngine.OfflineUserName = engine.DataSource.Security.CurrentLoggedUserName;
                    }

                    // CachingEnabled decides the strategy: merge the incremental result into the
                    // current list, or replace the list entirely.
                    if (engine.DataSource.CachingEnabled)
                    {
                        using (DebugStopwatchManager.Create($"DoMergeConnections"))
                        {
                            DoMergeConnections(engine.DataSource, connections);
                        }
                    }
                    else
                    {
                        using (DebugStopwatchManager.Create($"DoSetConnections"))
                        {
                            DoSetConnections(engine.DataSource, connections);
                        }
                    }
                }
                else
                {
                    // Unchanged data needs no fetch; the current entries stay and the manager is
                    // ready.
                    IsReady = true;
                }

                // Runs on both branches, including unchanged data, so the offline store reflects
                // the current settings and entries.
                OfflineManager.Save(engine.DataSource);
            }

        }

        /// <summary>
        /// A null data source never counts as loaded.
        /// </summary>
        private static bool IsLoadedDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            return LoadedDataSourceID == dataSource.ID;
        }

        /// <summary>
        /// Used before refreshing settings. When the data source is unreachable it offers offline
        /// mode (directly when AutoGoOffline is set) and then always throws
        /// UserCancelConnectionException, so the caller's refresh stops whatever the user chose.
        /// When reachable, an accepted offline prompt also cancels.
        /// </summary>
        private static void GoOfflineIfDataSourceIsNotAvailable(ConnectionEngine engine)
        {
            var dataSource = engine?.DataSource;
            if (dataSource == null)
            {
                return;
            }

            if (!DataSourceManager.IsDataSourceOnline(dataSource))
            {
                if (OfflineManager.OfflineModeAvailable(dataSource, true)
                    && (dataSource.AutoGoOffline || UIService.ShowYesNoQuestionMessage(MsgResources.TheDataSourceIsOfflineDoYouWantToConnectInOfflineMode) == DialogResult.Yes))
                {
                    // Marks the prompt as already answered so CheckPromptForOfflineMode does not
                    // ask again for this data source.
                    dataSource.HasVerifiedPromptForOfflineMode = true;

                    OfflineManager.GoOffline(dataSource, true);
                    if (OfflineManager.IsOffline)
                    {
                        IsReady = true;
                    }
                }
                else
                {
                    UIService.ShowErrorMessage(MsgResources.TheDataSourceIsOffline);
                }

                throw new UserCancelConnectionException();
            }

            if (CheckPromptForOfflineMode(engine))
                throw new UserCancelConnectionException();
        }

        /// <summary>
        /// Returns true only when the overrides changed. The saved override string is replaced and
        /// every entry's override mode is reset, so the next display re-applies them;
        /// LoadConnections then forces a full refresh.
        /// </summary>
        private static bool LoadConnectionOverrides(BaseConnectionDataSource dataSource)
        {
            if (!HasConnectionOverridesChanged(dataSource))
                return false;

            using (DebugStopwatchManager.Create("Reload connection overrides"))
            {
                // We need to re-apply the user connection overrides
                ConnectionOverrideManager.ConnectionUserOverridesSaverString = dataSource.Security.GetConnectionOverrides();
                dataSource.Engine.InternalConnectionList.List.ForEach(c => c.ResetOverrideMode());
                return true;
            }
        }

        /// <summary>
        /// Logs where the effective offline mode comes from: the manager, the group policy, the
        /// data source settings and the user settings, then the data source configuration and
        /// whether the vault allows offline. Data sources without offline support log nothing. The
        /// ",10" format right-aligns values in ten characters.
        /// </summary>
        private static void LoadConnectionsFromDataSourceLogMessages(ConnectionEngine engine)
        {
            var dataSource = engine?.DataSource;
            if (dataSource == null)
            {
                return;
            }

            if (!dataSource.SupportOfflineMode) return;

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblOfflineMode} : {OfflineManager.OfflineMode,10}"), ProfilerLevel.OfflineManager);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblGroupPolicySettings} : {PolicyManager.Policy.OfflineMode,10}"), ProfilerLevel.OfflineManager);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblDataSourceSettings} : {engine.DataSourceSettings?.OfflineMode}"), ProfilerLevel.OfflineManager);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblUserSettings} : {SecurityManager.CustomSecurity.OfflineMode,10}"), ProfilerLevel.OfflineManager);

            // For Manual and Granular offline modes, the session caching type is the meaningful
            // setting, so it is shown instead of the mode.
            string text = (dataSource.OfflineMode == OfflineMode.Manual || dataSource.OfflineMode == OfflineMode.Granular) ?
                     LocalizationManager.GetEnumText(dataSource.SessionCachingType) : LocalizationManager.GetEnumText(dataSource.OfflineMode);

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblDataSourceConfig}: {text,10}"), ProfilerLevel.OfflineManager);

            // A data source with no repository counts as allowing offline use.
            text = (dataSource.Repository == null || dataSource.Repository.IsAllowedOffline) ? UIResources.lblAllowOffline : BusinessResources.OfflineMode_Disabled;
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblVault} : {text,10}"), ProfilerLevel.OfflineManager);
        }

		private static void LoadConnectionsLogDebug(BaseConnectionDataSource dataSource)
		{

			BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Offline Mode : {OfflineManager.OfflineMode}"), ProfilerLevel.Debug);
			BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Caching Type : {dataSource.SessionCachingType}"), ProfilerLevel.Debug);
			LogConnectionCacheInfo(dataSource);
		}

		/// <summary>
		/// Fetches the settings from the data source and saves the offline store immediately, so a
		/// later offline load sees the same settings. When the settings' policies are refused, the
		/// load is aborted with UserCancelConnectionException.
		/// </summary>
		private static void LoadDataSourceSettingsFromDataSource(ConnectionEngine engine)
		{
			if (engine == null) return;

			using (DebugStopwatchManager.Create("GetDataSourceSettings", true, ProfilerLevel.Default))
			{
				engine.DataSourceSettings = engine.DataSource.GetDataSourceSettings();                   
				OfflineManager.Save(engine.DataSource);
				if (!DataSourceManager.ApplyPolicies(engine.DataSourceSettings))
				{
					throw new UserCancelConnectionException();
				}
			}
		}

		/// <summary>
		/// Returns false to stop the load: no data source, an architecture disabled by policy,
		/// going offline while fetching settings, or settings refused by ProcessDataSourceSettings.
		/// The private vault skips all checks. When nothing changed, the settings are fetched only
		/// if missing, and refused policies throw instead of returning false.
		/// </summary>
		private static bool ValidatePolicies(ConnectionEngine engine, bool hasChanged)
		{
            BaseConnectionDataSource dataSource = engine?.DataSource;
			if (dataSource == null) return false;

            if (dataSource.PrivateVaultMode) return true;

            if (PolicyManager.Policy.DisableX86 && ApplicationManager.Is32Bit)
			{
				UIService.ShowErrorMessage(MsgResources.X86ApplicationDisabled);
				return false;
			}

			if (PolicyManager.Policy.DisableX64 && ApplicationManager.Is64Bit)
			{
				UIService.ShowErrorMessage(MsgResources.X64ApplicationDisabled);
				return false;
			}

			if (hasChanged)
			{
                using (DebugStopwatchManager.Create("LoadDataSourceSettingsFromDataSource", true, ProfilerLevel.Default))
				{
					LoadDataSourceSettingsFromDataSource(engine);
				}

				// Fetching the settings may itself switch to offline mode; in that case the online
				// load does not continue.
				if (OfflineManager.IsOffline)
				{
					return false;
				}

				if (!ProcessDataSourceSettings(engine))
				{
					return false;
				}
			}
			else
			{
                using (DebugStopwatchManager.Create("GetDataSourceSettings - NoChange", true, ProfilerLevel.Default))
				{
					if (engine.DataSourceSettings == null)
					{
						engine.DataSourceSettings = dataSource.GetDataSourceSettings();
					}
				}

				if (!DataSourceManager.ApplyPolicies(engine.DataSourceSettings))
				{
					throw new UserCancelConnectionException();
				}
			}

			return true;
		}

		/// <summary>
		/// Applies the data source settings to this client and returns false when the client must
		/// not continue. It checks client and version restrictions (the version checks are skipped
		/// under the PowerShell host), processes policies, the system message and the serial, and
		/// finally checks the server version. A private vault or missing settings pass without any
		/// check.
		/// </summary>
		private static bool ProcessDataSourceSettings(ConnectionEngine engine)
		{
			DataSourceSettings dsSettings = engine?.DataSourceSettings;

			if (engine?.DataSource?.PrivateVaultMode == true) return true;

            if (dsSettings == null) return true;

			if (ApplicationManager.IsRemoteDesktopManager)
			{
				if (!DataSourceSettings.AllowAccessLinuxRDM)
				{
					UIService.ShowWarningMessage(MsgResources.ConnectionRefusedTheDataSourceRefusesConnectionsFromTheLinuxRDMClient);
					return false;
				}
			}

			if (!PowerShellManager.IsPowerShell)
			{
				if (DataSourceSettings.CheckMinimalVersionLinux)
				{
					if (!ValidateMinimalVersion(engine)) return false;
				}

				if (DataSourceSettings.CheckMaximalVersionLinux)
				{
					if (!ValidateMaximalVersion(engine)) return false;
				}
			}

			DataSourceManager.ProcesDataSourceSettingsPolicies(engine);

			DataSourceManager.ProcessDataSourceSystemMessage(engine);

			RegistrationManager.TrySetSerialFromUser(engine);

			// A serial in the settings is applied only when it is not one of the settings' own
			// licences.
			if (!string.IsNullOrEmpty(engine.DataSourceSettings.Serial))
			{
				if (engine.DataSourceSettings.Licenses.IsNullOrEmpty() || engine.DataSourceSettings.Licenses.All(l => l.Serial != engine.DataSourceSettings.Serial))
				{
					// On a trial, the data source serial is applied. If it is expired it is
					// applied anyway with expiration ignored; if it cannot be read, the previous
					// serial is restored with expiration ignored.
					if (RegistrationManager.IsTrial)
					{
						var currentSerial = RegistrationManager.Serial;

						var res = RegistrationManager.SetSerial(engine.DataSourceSettings.Serial);
						if (res == RegistrationError.Expired)
						{
							RegistrationManager.SetSerial(engine.DataSourceSettings.Serial, true); // ignore expiration
						}
						else if (res == RegistrationError.UnableToReadSerial)
						{
							RegistrationManager.SetSerial(currentSerial, true); // ignore expiration
						}
					}
					else
					{
						// On a registered copy, the data source serial replaces the current one
						// only when it has an expiration and the current one has none or expires
						// earlier. Example: current serial expiring in one month and data source
						// serial in twelve months, so the data source serial is applied.
						var expirationDateResource = RegistrationManager.GetExpirationDateFromSerial(RegistrationManager.Serial);
						var expirationDateDatasource = RegistrationManager.GetExpirationDateFromSerial(engine.DataSourceSettings.Serial, false);
						if (expirationDateDatasource != null)
						{
							if (expirationDateResource == null || expirationDateResource < expirationDateDatasource)
							{
								RegistrationManager.SetSerial(engine.DataSourceSettings.Serial, true);
							}
						}
					}
				}
			}

			// For data sources of other types, the cast gives null.
			if (!RDMSManager.CheckServerVersion(engine.DataSource as RDMSConnectionDataSource))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blocks clients newer than the maximum version in the settings. An invalid or empty
		/// maximum allows the client. A newer client gets a warning (the custom message when set)
		/// and an attempt to start the configured installer. Administrators are then allowed to
		/// continue; anyone else is refused.
		/// </summary>
		private static bool ValidateMaximalVersion(ConnectionEngine engine)
		{
			var version = engine.DataSourceSettings.RDMMaximalVersionLinux;
			if (!VersionUtils.IsValid(version)) return true;

			var message = engine.DataSourceSettings.MaximalLinuxVersionMessage;
			var installer = engine.DataSourceSettings.RDMInstallerPathLinux;

			if (!string.IsNullOrEmpty(version) && new Version(SystemService.AssemblyVersion) > new Version(version))
			{
				if (string.IsNullOrEmpty(message))
				{
					UIService.ShowWarningMessage(string.Format(MsgResources.DataSourceMaximalVersionCheckFailed, version, ConnectionManager.DataSource.Name));
				}
				else
				{
					UIService.ShowWarningMessage(message + "\r\n\r\n" + MsgResources.PleaseContactYourRDMAdministrator);
				}

				if (!string.IsNullOrEmpty(installer))
				{
					try
					{
						// Failing to start the installer is ignored; the warning has already been
						// shown.
						Process.Start(installer);
					}
					catch
					{
					}
				}

				if (!SecurityManager.IsAdministrator)
				{
					return false;
				}
			}

			return true;
		}

		private static bool ValidateMinimalVersion(ConnectionEngine engine)
		{
			var version = engine.DataSourceSettings.RDMMinimalVersionLinux;
			if (!VersionUtils.IsValid(version)) return true;

			var message = engine.DataSourceSettings.MinimalLinuxVersionMessage;
			var installer = engine.DataSourceSettings.RDMInstallerPathLinux;

			if (!string.IsNullOrEmpty(version) && new Version(SystemService.AssemblyVersion) < new Version(version))
			{
				if (string.IsNullOrEmpty(message))
				{
					UIService.ShowWarningMessage(string.Format(MsgResources.DataSourceVersionCheckFailled, version, ConnectionManager.DataSource.Name));
				}
				else
				{
					UIService.ShowWarningMessage(message + "\r\n\r\n" + MsgResources.PleaseContactYourRDMAdministrator);
				}

				if (!string.IsNullOrEmpty(installer))
				{
					try
					{
						Process.Start(installer);
					}
					catch { }
				}


				if (!SecurityManager.IsAdministrator)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Raised only through InvokeConnectionChanged.
		/// </summary>
		public static event Action CurrentConnectionChanged;

		/// <summary>
		/// Returns a snapshot array of the current data source's engine list; later changes to the
		/// list do not appear in it. Outside a batch the list is sorted first and an engine that
		/// cannot be found gives an empty array. Inside a batch the sort is skipped.
		/// </summary>
		public static Connection[] Connections
		{
			get
			{
				if (DataSource == null || !DataSource.IsInBatch)
				{
					var engine = EngineCurrencyManager.Engine(ConnectionManager.DataSource);
					if (engine == null)
					{
						return new Connection[0];
					}

					engine.InternalConnectionList.Sort(false);
				}
				
				return EngineCurrencyManager.Engine(ConnectionManager.DataSource).InternalConnectionList.ToArray();
			}
		}

        public static BaseConnectionDataSource DataSource
		{
			get
			{
				// With no data sources defined, this is null. Otherwise the default data source
				// (the first one when none is marked) becomes current on first access.
				if (DataSourceManager.DataSources.Length == 0) return null;

				if (currentDataSource == null)
				{
					currentDataSource = DataSourceManager.GetDefaultDataSource();
				}
				return currentDataSource;
			}
			// Switching data source: the old one is unselected and its cache reset, the user info
			// is cleared, the new one loads its engine data, and the view is refreshed with option
			// state saving disabled. The refresh timer is stopped before anything else, even for a
			// null or unchanged value.
			set
			{
				refreshTimer.Enabled = false;

				// Null or the same data source changes nothing and raises no event.
				if (value == null || value == currentDataSource) return;

				try
				{
					// Before the main form exists, only the field is set. The outer finally still
					// raises DataSourceChanged, because the return happens inside the try.
					if (UIService.FrmMain == null)
					{
						currentDataSource = value;
						return;
					}

					if (currentDataSource != null)
					{
						currentDataSource.BeforeUnselect();

						currentDataSource.ResetConnectionCache();
					}


					SecurityManager.ClearUserInfo();
					SecurityManager.ClearUserInfo();
					currentDataSource = value;

					if (currentDataSource != null)
					{
						currentDataSource.LoadEngineData();

						currentDataSource.AfterSelect();
					}

					// Option state saving is disabled during the refresh and re-enabled in the
					// inner finally, so an exception in the refresh cannot leave it off.
					OptionManager.OptionExtension.DisableSaveStates();

					try
					{
						// The new data source starts with no cancelled login and an empty user
						// cache, so its first load prompts normally.
						currentDataSource.UserCancelled = false;

						currentDataSource.RestUserCache();

						RepositoryManager.ResetCache();

						UIService.FrmMain.RefreshSelectedDataSource();

						// The summary view does not show entries, so the load is skipped there.
						if (UIService.ViewMode != ViewMode.Summary)
						{
							RefreshConnections();
						}

						if (UIService.AllPhasesInitialized)
						{
							UIService.FrmMain.RefreshView(true);
						}

					}
					finally
					{
						OptionManager.OptionExtension.EnableSaveStates();
					}


				}
				finally
				{
					// Raised whether the switch succeeded or threw, with the data source current
					// at that point.
					DataSourceManager.InvokeDataSourceChanged(currentDataSource, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Null when there is no data source, like the Guid variant below.
		/// </summary>
		public static string DataSourceID => DataSource?.ID.ToString();
		
		public static Guid? DataSourceIDGuid => DataSource?.ID;

		public static DataSourceSettings DataSourceSettings
		{
			get
			{
				// In design mode there is no engine, so a blank settings object is returned
				// instead.
				if (ApplicationManager.DesignMode)
				{
					return new DataSourceSettings();
				}
				return EngineCurrencyManager.DataSourceEngine.DataSourceSettings;
			}
		}

		public static bool DisableRefreshTimer { get; set; }

		/// <summary>
		/// True only while Logoff refreshes the view; RefreshConnections then resets the engine
		/// instead of loading.
		/// </summary>
		public static bool IsInLogOffState { get; private set; }

		/// <summary>
		/// Set by the load paths and combined in LoadConnections' finally block; most edits and
		/// creations are refused while it is false and the manager is not offline.
		/// </summary>
		public static bool IsReady { get; set; }

		public static bool IsReadyOrOffline
		{
			get
			{
				// Registration must be ready before either state counts.
				if (!RegistrationManager.IsReady) return false;
				return IsReady || OfflineManager.IsOffline;
			}
		}

		public static bool RefreshTimerRunning { get; private set; }

		/// <summary>
		/// Sessions are computed on every read from a fresh Connections snapshot.
		/// </summary>
		public static Connection[] Sessions => Connections.Where(connection => ConnectionDefinitionManager.IsSessionType(connection: connection, checkForSwitchType: true)).ToArray();

		/// <summary>
		/// Adds a new entry and saves it. Unless skipPrivateVaultDataSourceCheck, a shared template
		/// or forceSharedConnection applies, the entry goes to the private vault while it is
		/// current. Offline, the entry is recorded as an offline creation; online it replaces any
		/// entry with the same ID, gets creation stamps and is saved with its private attachment.
		/// </summary>
		public static void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate = false, bool forceSharedConnection = false, bool skipPrivateVaultDataSourceCheck = false)
		{
            if (!skipPrivateVaultDataSourceCheck && PrivateConnectionManager.IsCurrent && !isSharedTemplate && !forceSharedConnection)
            {
                dataSource = PrivateConnectionManager.PrivateDataSource;
            }

            // Takes the repository of the data source that will store the entry, after the private
            // vault redirect.
            connection.RepositoryID = dataSource.RepositoryID;

			var dsEngine = dataSource.Engine;

			if (OfflineManager.IsOffline)
			{
				// Offline creation needs offline editing to be allowed; otherwise the entry is
				// dropped silently.
				if (!OfflineManager.AllowOfflineEdit)
				{
					return;
				}

				connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
				connection.CreationDateTime = DateTime.UtcNow;
				connection.OfflineAction = OfflineAction.Create;

				// A private vault that is not of the favourites type saves through the data source
				// directly. Other cases only record the change in the offline store and the
				// in-memory list.
				if (PrivateConnectionManager.IsCurrent && !isSharedTemplate && !forceSharedConnection && dsEngine.DataSource.PrivateVaultConnectionTypeResolved != PrivateVaultConnectionType.Favorites)
				{
					DoSaveConnection(connection, null, dataSource);
				}
				else
				{
                    OfflineManager.SyncWithOffline(connection, dataSource);
                    dsEngine.InternalConnectionList.Add(connection);
                }
                
				UIService.FrmMain.RefreshView(false);

				return;
			}

			// Online additions need a ready manager.
			if (!IsReady) return;

			if (OfflineManager.IsOffline) return;

			if (dataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return;
			}
			
			// An entry with the same ID is removed and disposed before the new one is stored, so
			// the list never holds both.
			var conn = dsEngine.FindConnection(connection.ID);
			if (conn != null)
			{
				dsEngine.InternalConnectionList.Remove(conn);
				conn.Dispose();
			}

			connection.SharedTemplate = isSharedTemplate;
			connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
			connection.CreationDateTime = DateTime.UtcNow;

			// In a private vault that is not of the favorites type, the entry is saved but never
			// added to the in-memory list here. Shared templates and the root entry (the engine
			// keeps it, as a load does) are never added to the list.
			if (!PrivateConnectionManager.IsCurrent || dsEngine.DataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Favorites)
			{
				if (!isSharedTemplate && connection.ConnectionType != ConnectionType.Root) dsEngine.InternalConnectionList.Add(connection);
				OfflineManager.Merge(dataSource, connection);
			}

			DoSaveConnection(connection, null, dataSource);
            // isNew skips deleting an earlier attachment. Nothing is saved when the entry has no
            // embedded data info.
            DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, dataSource: dataSource, isNew: true);
        }

        /// <summary>
        /// Adds several entries and saves them in one DoSaveConnections call. The same private
        /// vault, offline and ready rules as AddConnection apply per entry. Once an entry switches
        /// dataSource to the private vault, dataSource stays the private vault for the rest of the
        /// loop and for the save. dsEngine is taken from the data source passed in, before any
        /// switch.
        /// </summary>
        public static void AddConnections(BaseConnectionDataSource dataSource, List<Connection> connections)
		{
			var sharedConnections = new List<Connection>(); 
			var dsEngine = dataSource.Engine;
			foreach (var connection in connections)
			{
				if (PrivateConnectionManager.IsCurrent && !connection.SharedTemplate)
				{
					dataSource = PrivateConnectionManager.PrivateDataSource;
				}
				connection.RepositoryID = dataSource.RepositoryID;

				if (OfflineManager.IsOffline)
				{
					// Offline entries that cannot be edited are skipped, but the loop goes on with
					// the rest.
					if (!OfflineManager.AllowOfflineEdit) continue;

					connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
					connection.CreationDateTime = DateTime.UtcNow;
					connection.OfflineAction = OfflineAction.Create;

					if (PrivateConnectionManager.IsCurrent && !connection.SharedTemplate)
					{
                        sharedConnections.Add(connection);
                    }
					else
					{
                        OfflineManager.SyncWithOffline(connection, dataSource);
                        dsEngine.InternalConnectionList.Add(connection);                         
						UIService.FrmMain.RefreshView(false);
					}

					continue;
				}

				if (!IsReady) continue;

				if (dataSource.IsExpired)
				{
					UIService.ShowExpiredSubscriptionMessage();
					continue;
				}

				var conn = dsEngine.FindConnection(connection.ID);
				if (conn != null)
				{
					dsEngine.InternalConnectionList.Remove(conn);
					conn.Dispose();
				}

				connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
				connection.CreationDateTime = DateTime.UtcNow;

				// While the private vault is current, online entries are saved but not added to
				// the in-memory list or the offline store.
				if (!PrivateConnectionManager.IsCurrent)
				{
                    if (!connection.SharedTemplate)
                    {
						dsEngine.InternalConnectionList.Add(connection);
					}
					OfflineManager.Merge(dataSource, connection);
                }
			}

			connections.AddRange(sharedConnections);
			DoSaveConnections(connections, dataSource);
			UIService.FrmMain.RefreshView(false);
		}

		/// <summary>
		/// Two entries are equal when they share data source and ID and are the same copy.
		/// Multi-group copies share an ID and differ by GroupMain, so when either entry belongs to
		/// several groups GroupMain decides; entries with a single group each are equal by ID
		/// alone. Null on either side is never equal.
		/// </summary>
		public static bool AreEquals(Connection c1, Connection c2)
		{
			if (c1 == null || c2 == null)
				return false;
			if (c1 == c2)
				return true;

			if (c1.DataSourceID != c2.DataSourceID || c1.ID != c2.ID)
			{
				return false;
			}
			
			if (c1.Groups.Length == 1 && c2.Groups.Length == 1)
			{
				return true;
			}

			return c1.GroupMain == c2.GroupMain;
		}

		public static bool CanCloseConnection(Connection connection)
		{
			return CanCloseConnection(new Connection[] { connection });
		}

		/// <summary>
		/// Only the first entry is checked. A Putty entry counts as closable even when it is not
		/// tracked as opened.
		/// </summary>
		public static bool CanCloseConnection(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			return OpenedConnectionManager.IsOpened(currentConnections[0]) || currentConnections[0].ConnectionType == ConnectionType.Putty;
		}

		/// <summary>
		/// True as soon as any entry in the array is opened.
		/// </summary>
		public static bool CanCloseConnections(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			foreach (Connection connection in currentConnections)
			{
				if (OpenedConnectionManager.IsOpened(connection))
				{
					return true;
				}
			}

			return false;
		}

		public static bool CanEditOnOpen(Connection connection)
		{
			if (connection == null) return false;
			
			return SecurityManager.EnableEdit(connection);
		}

		/// <summary>
		/// Any RDPConfigured entry in the selection gives FolderSelected; everything else,
		/// including an empty selection, gives NothingSelected.
		/// </summary>
		public static QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections)
		{
            if (currentConnections.IsNullOrEmpty())
            {
				return QuickScriptActionState.NothingSelected;
            }

			if (currentConnections.Any(c => c.ConnectionType == ConnectionType.RDPConfigured))
            {
				return QuickScriptActionState.FolderSelected;
            }

			return QuickScriptActionState.NothingSelected;
		}

		/// <summary>
		/// Needs at least one opened RDPConfigured entry.
		/// </summary>
		public static bool CanExecuteScript(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			return currentConnections.Any(c => c.ConnectionType == ConnectionType.RDPConfigured && OpenedConnectionManager.IsOpened(c));
		}

		public static bool CanExecuteTerminalScript(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			// Terminal entries with SubMode 1 or 2, virtualization and OpenLinks entries qualify,
			// unless policy disables scripts through the terminal.
			if (currentConnections.Any(c => (c.ConnectionType == ConnectionType.Terminal && (c.SubMode == 1 || c.SubMode == 2)) || c.ConnectionType == ConnectionType.Virtualization || c.ConnectionType == ConnectionType.OpenLinks))
			{
				return !PolicyManager.Policy.DisableExecuteScriptsViaTerminal;
			}

			return false;
		}

		public static bool CanFocusConnection(Connection currentConnection)
		{
			if (currentConnection == null)
				return false;

			return CanFocusConnection(new Connection[] { currentConnection });
		}

		/// <summary>
		/// Exactly one opened entry that is not WindowsSoftware can be focused.
		/// </summary>
		public static bool CanFocusConnection(Connection[] currentConnections, bool checkForConnectionType = false)
		{

            return currentConnections != null && currentConnections.Length == 1 && OpenedConnectionManager.IsOpened(currentConnections[0]) && currentConnections[0].ConnectionType != ConnectionType.WindowsSoftware;
		}

		public static bool CanLogOffConnections(Connection[] currentConnections)
		{
			if (currentConnections.IsNullOrEmpty()) return false;

            // Any entry whose type supports log off and that can currently log off is enough.
            return currentConnections.Any(connection => ConnectionTypeManager.SupportLogOff(connection.ConnectionType, connection.ConnectionSubType) && ConnectionTypeManager.CanLogOff(connection));
		}

		/// <summary>
		/// A null array gives false, as does an array with no hideable entry.
		/// </summary>
		public static bool CanUnhideConnection(Connection[] currentConnections)
		{
			if (currentConnections == null)
			{
				return false;
			}

			foreach (Connection connection in currentConnections)
			{
				if (EmbeddedViewService.CanUnhideConnection(connection))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Copies the entries with new IDs. Each entry's serialized clone has every old ID of the
		/// set replaced by its new ID as text. References between entries of the same set (for
		/// example a credential link to another copied entry) point to the new copies as well. Only
		/// text equal to an ID's default string form is rewritten. Entries that fail to deserialize
		/// are left out of the result.
		/// </summary>
		public static Connection[] ChangeConnectionsIDs(Connection[] connections)
		{
			List<Connection> lstConfigureds = new List<Connection>();
			var lstName = new List<KeyValuePair<string, string>>();
			foreach (Connection connection in connections)
			{
				lstName.Add(new KeyValuePair<string, string>(connection.ID.ToString(), Guid.NewGuid().ToString()));
			}

			foreach (Connection baseConnection in connections)
			{
				string temp = SerializationManager.SaveObjectToString(baseConnection.Clone(true, true));
				foreach (KeyValuePair<string, string> current in lstName)
				{
					temp = temp.Replace(current.Key, current.Value);
				}

				var configured = SerializationManager.LoadObjectFromString(temp, typeof(Connection)) as Connection;
				if (configured != null)
				{
					lstConfigureds.Add(configured);
				}
			}

			return lstConfigureds.ToArray();
		}

		/// <summary>
		/// The clone keeps the ID (the first Clone argument is false) and drops the password
		/// history. A null entry gives null.
		/// </summary>
		public static Connection CloneConnection(Connection connection, bool cloneSubConnections)
		{
			if (connection == null) return null;

			var connectionClone = connection.Clone(false, cloneSubConnections);

			connectionClone.ClearPasswordHistory();

			return connectionClone;
		}

		public static void CloseConnection(Connection connection)
		{
			if (connection == null) return;

			OpenedConnectionManager.Close(connection.ID);
		}
		
		/// <summary>
		/// Keeps one copy per multi-group entry: entries with no Group, or whose GroupMain is the
		/// first part of Group. Example: Group "A;B" with GroupMain "A" gives "A;B;" starting with
		/// "A;", so it is kept; the copy with GroupMain "B" is dropped.
		/// </summary>
		public static Connection[] ConnectionsNoMultiGroup()
		{
			List<Connection> lstConnections = new List<Connection>();

			lstConnections.AddRange(Connections.Where(c => string.IsNullOrEmpty(c.Group) || (c.Group + ";").StartsWith(c.GroupMain + ";")));

			return lstConnections.ToArray();
		}

		/// <summary>
		/// Searches session, data entry, group and credential type descriptors in that order,
		/// comparing names case-insensitively in the current culture; the first match wins and no
		/// match gives null. Sessions receive the subtype, data entries open embedded, group types
		/// become MultiExec entries with that group type, and credential types become
		/// CredentialEntry entries with that credential type.
		/// </summary>
		public static Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
		{
			foreach (ConnectionTypeDescriptor subject in ConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(subject.ConnectionType, true);
					conn.ConnectionSubType = subType;
					
					return conn;
				}
			}

			foreach (DataEntryConnectionTypeDescriptor subject in DataEntryConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = DataEntryConnectionTypeManager.CreateConnection(subject.ConnectionType);
					conn.OpenEmbedded = true;

                    return conn;
				}
			}
			
			foreach (GroupConnectionTypeDescriptor subject in GroupConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(ConnectionType.MultiExec, true);
					conn.GroupDetails.GroupType = subject.ConnectionType;

					return conn;
				}
			}

			foreach (CredentialResolverConnectionTypeDescriptor subject in CredentialTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(ConnectionType.CredentialEntry, true);
					conn.Credentials.CredentialType = subject.ConnectionType;

					return conn;
				}
			}

			return null;
		}

        #region Method

        /// <summary>
        /// Create new connection instance with default configuration
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="useDefaultSettings">Use the default template</param>
        /// <returns>Connection instance</returns>
        public static Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            // The security defaults below are set after creation, so they also overwrite the
            // values of a default template.
            var newConnection = CreateConnectionInstance(connectionType, useDefaultSettings);

            newConnection.Security.CheckOutMode = CheckOutMode.Recommended;
            newConnection.Security.CheckOutCommentMode = CheckOutCommentMode.Optional;
            newConnection.Security.AllowOffline = AllowOffline.Recommended;

            return newConnection;
        }

        /// <summary>
        /// Create new connection instance with default configuration
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="useDefaultSettings">Use the default template</param>
        /// <returns>Connection instance</returns>
        public static Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            // A default template, when one exists for the type, is returned as is, without
            // SetDefaultOptions.
            if (useDefaultSettings)
            {
                var defaultTypeTemplate = TemplateManager.CreateDefaultTypeTemplate(connectionType, string.Empty, true, string.Empty);

                if (defaultTypeTemplate != null)
                {
                    return defaultTypeTemplate;
                }
            }

            var newConnection = new Connection()
            {
                ConnectionType = connectionType
            };

            SetDefaultOptions(newConnection, connectionType);

            return newConnection;
        }

        /// <summary>
        /// Cretae a new data entry connection with Library current settings
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Connection CreateDataEntryConnection(IConnectionSource source)
        {
            if (source == null)
            {
                return null;
            }

            // The new entry goes into the source's current group.
            return ConnectionManager.CreateNewConnection(source.CurrentGroup, string.Empty, ConnectionType.DataEntry);
        }

        /// <summary>
        /// Create group connection
        /// </summary>
        /// <param name="currentGroup"></param>
        /// <returns></returns>
        public static Connection CreateGroupConnection(string currentGroup)
        {
            Connection groupConnection = CreateConnectionInstance(ConnectionType.GroupConnection);
            groupConnection.Group = currentGroup;
            // The name is the last backslash-separated part of the group path. Example:
            // "Servers\Web" gives "Web"; a null group gives an empty name.
            groupConnection.Name = currentGroup?.Split('\\').LastOrDefault() ?? string.Empty;

            return groupConnection;
        }

        /// <summary>
        /// Create new connection
        /// </summary>
        /// <param name="currentGroup">Current group</param>
        /// <param name="templateId">Template identifier</param>
        /// <param name="connectionType">Connection type</param>
        public static Connection CreateNewConnection(string currentGroup, string templateId, ConnectionType connectionType)
        {
            // Creation needs a ready manager or offline mode; otherwise null.
            if (!IsReady && !OfflineManager.IsOffline)
            {
                return null;
            }

            Connection result = null;

            // An empty templateId means "no template", so a default instance is created. A
            // non-empty ID creates from that template. Null creates a default instance only when
            // no templates are configured. In every other case, or when creation fails, the user
            // picks a template.
            if (templateId == string.Empty)
            {
                //Create new normal connection
                result = ConnectionManager.CreateConnectionInstance(connectionType, true);
            }
            else if (!string.IsNullOrEmpty(templateId))
            {
                //Create from selected template
                result = TemplateManager.CreateFromTemplate(templateId, true);
            }
            else if (OptionManager.Options.Templates.Count == 0)
            {
                //Create new normal connection
                result = ConnectionManager.CreateConnectionInstance(connectionType, true);
            }

            //No template selected
            if (result == null)
            {
                // A cancelled template choice cancels the creation.
                result = TemplateManager.SelectAddEntryTemplate();

                if (result == null)
                {
                    return null;
                }
            }

            // A group already set by the template is kept; only an empty group is filled.
            if (string.IsNullOrEmpty(result.Group))
            {
                result.Group = currentGroup;
            }

            TemplateManager.InitializeTemplateInstance(result, true);

            return result;
        }

        public static Connection CreateNewDataEntryConnection(string currentGroup)
        {
            return CreateNewConnection(currentGroup, string.Empty, ConnectionType.DataEntry);
        }

        /// <summary>
        /// Builds one string from each entry's update time, else its creation time, else its ID,
        /// with no separator. Dates are formatted with the current culture. A null or empty array
        /// gives an empty string.
        /// </summary>
        public static string CreateStamp(Connection[] connectionToStamps)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(connectionToStamps))
            {
                return string.Empty;
            }

            StringBuilder success = new StringBuilder();

            foreach (Connection connection in connectionToStamps)
            {
                if (connection.UpdateDateTime == null)
                {
                    if (connection.CreationDateTime == null)
                    {
                        success.Append(connection.ID);
                    }
                    else
                    {
                        success.Append(connection.CreationDateTime);
                    }
                }
                else
                {
                    success.Append(connection.UpdateDateTime);
                }
            }

            return success.ToString();
        }

        /// <summary>
        /// Create virtual group connection
        /// </summary>
        /// <param name="currentGroup">Current group path</param>
        /// <returns>New virtual group connection</returns>
        public static Connection CreateVirtualGroupConnection(string currentGroup)
        {
            Connection virtualGroupConnection = CreateGroupConnection(currentGroup);

            if (virtualGroupConnection == null)
            {
                return null;
            }

            // The name from CreateGroupConnection is replaced by FileManager.GetFileName of the
            // path.
            virtualGroupConnection.Name = FileManager.GetFileName(currentGroup);
            virtualGroupConnection.Group = currentGroup;
            virtualGroupConnection.GroupDetails.IsVirtual = true;

            return virtualGroupConnection;
        }

        /// <summary>
        /// Delete the selected connection
        /// </summary>
        /// <param name="connection">current connection</param>
        public static bool DeleteConnection(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource dataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Current)
        {
            if (connection == null)
            {
                return false;
            }

            var engine = dataSource.Engine;

            switch (destination)
            {
                case ConnectionDataSourceDestination.Current:

                    if (PrivateConnectionManager.IsCurrent)
                    {
                        dataSource = PrivateConnectionManager.PrivateDataSource;
                    }

                    break;
                case ConnectionDataSourceDestination.Private:

                    dataSource = PrivateConnectionManager.PrivateDataSource;

                    break;
            }

            switch (destination)
            {
                case ConnectionDataSourceDestination.Current:

                    if (PrivateConnectionManager.IsCurrent)
                    {
                        dataSource = PrivateConnectionManager.PrivateDataSource;
                    }

                    break;
                case ConnectionDataSourceDestination.Private:

                    dataSource = PrivateConnectionManager.PrivateDataSource;

                    break;
            }

            // Offline deletion needs offline editing to be allowed; it returns false otherwise.
            if (OfflineManager.IsOffline)
            {
                if (OfflineManager.AllowOfflineEdit)
                {
                    connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                    connection.UpdateDateTime = DateTime.Now;
                    // Marked as Deleted so the offline layer removes it on the next
                    // synchronisation.
                    connection.OfflineAction = OfflineAction.Deleted;
                    OfflineManager.SyncWithOffline(connection, dataSource);

                    engine.InternalConnectionList.Remove(connection);
                    LogManager.LogConnectionDeleted(connection);
                    FavoriteManager.RemoveFromFavorite(connection);
                    connection.Dispose();

                    // Outside the private vault, the list is rebuilt from the cache so it matches
                    // the recorded deletion.
                    if (!PrivateConnectionManager.IsCurrent)
                    {
                        LoadConnectionsFromOffline(engine, true);
                    }

                    if (!PrivateConnectionManager.IsCurrent)
                    {
                        LoadConnectionsFromOffline(engine, true);
                    }

                    return true;
                }

                return false;
            }

            if (!IsReady)
            {
                return false;
            }

            // The entry leaves the in-memory list before the data source is asked; a refused
            // deletion returns false with the entry already out of the list.
            engine.InternalConnectionList.Remove(connection);

            // Saved states are removed through the current DataSource, which may differ from the
            // data source deleting the entry.
            DataSource.State.DeleteAllStatesFromConnection(connection.ID);

            if (!dataSource.DeleteConnection(connection))
            {
                return false;
            }

            FavoriteManager.RemoveFromFavorite(connection);
            LogManager.LogConnectionDeleted(connection);

            connection.Dispose();
            // The backup runs only after a confirmed deletion.
            DoBackup(engine);

            return true;
        }

        /// <summary>
        /// Delete connection shortcut
        /// </summary>
        /// <param name="connectionDataSource">Data source holding the connection</param>
        /// <param name="connection">connection to be deleted</param>
        /// <returns>false if an error has occur</returns>
        public static bool DeleteConnectionShortcut(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            // Allowed when ready, or offline with offline editing allowed. The shortcut is removed
            // from the list, its membership in its GroupMain is deleted and the entry is saved,
            // without the private vault redirect and without an offline tree refresh, then
            // disposed.
            if (!IsReady)
                if (!OfflineManager.IsOffline || !OfflineManager.AllowOfflineEdit)
                    return false;
            connectionDataSource.Engine.InternalConnectionList.Remove(connection);
            LogManager.LogConnectionShortcutDeleted(connection);
            GroupConnectionTypeManager.DeleteMultiGroups(connection, connection.GroupMain);
            SaveConnection(connectionDataSource, connection, null, ConnectionDataSourceDestination.Current, true, false);
            connection.Dispose();
            return true;
        }

        /// <summary>
        /// Distinct all the group name
        /// </summary>
        /// <param name="items">Connection</param>
        /// <returns>All distincted group name</returns>
        public static string[] DistinctGroupList(Connection[] items)
        {
            // Null entries are skipped; a null or empty array gives an empty array.
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(items)) { return new string[0]; }

            return items.Where(c => c != null).Select(c => c.GroupMain).Distinct().ToArray();
        }

        /// <summary>
        /// Execute channel test
        /// </summary>
        /// <param name="list"></param>
        public static void ExecuteChannelTest(Connection[] list)
        {
            // Sends a test message only to entries with an opened embedded session whose view
            // supports jumping and whose channel is open. Others are skipped silently.
            list.ForEach(c =>
            {
                var watcher = OpenedConnectionManager.Find(c.ID);

                if (watcher?.ConnectionResult == null)
                {
                    return;
                }

                if (!(watcher.ConnectionResult is EmbeddedConnectionResult forTest))
                {
                    return;
                }

                if (!(EmbeddedViewService.GetEmbeddedView(forTest) is IJumpView embedded))
                {
                    return;
                }

                if (!JumpManager.IsChannelOpened(embedded.JumpClient))
                {
                    return;
                }

                JumpMessage message = new JumpMessage
                {
                    Type = JumpMessageType.Test,
                    Message = "Hello World!"
                };

                embedded.SendMessage(message);
            });
        }

        /// <summary>
        /// Each read of Connections builds a new snapshot (sorted outside a batch), and this method
        /// reads it twice.
        /// </summary>
        public static bool Exists(Guid id)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(Connections))
            {
                return false;
            }

            foreach (Connection connection in Connections)
            {
                if (connection.ID == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null when the data connection string cannot be extracted.
        /// </summary>
        public static string ExtractConnectionString(Connection connection, bool applyCredentials)
        {
            var con = ExtractDataConnectionString(connection, applyCredentials);

            if (con == null)
            {
                return null;
            }

            return con.ConnectionString;
        }

        /// <summary>
        /// Returns the host credentials, never null: an empty CredentialInfo stands for a null
        /// entry, a failed preparation or credentials that cannot be used insecurely.
        /// </summary>
        public static CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve = true)
        {
            if (connection == null)
            {
                return new CredentialInfo();
            }

            // The clone lets AllowPasswordVariable be turned off without changing the caller's
            // entry.
            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            if (applyCredentials)
            {
                // ExtractData returns a prepared copy with credentials resolved, or null when the
                // type is unknown.
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return new CredentialInfo();
                }
            }

            return ConnectionTypeManager.GetHostCredentialInfo(connection, resolve);
        }

        public static DataConnectionString ExtractDataConnectionString(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            // No CanUseInsecure check here: the connection string is returned even when the
            // credentials refuse insecure use.
            return ConnectionTypeManager.GetConnectionString(connection, applyCredentials);
        }

        public static DataPrivateKey ExtractDataPrivateKey(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetPrivateKey(connection, applyCredentials);
        }

        /// <summary>
        /// Null for a null entry, a failed preparation, or credentials that cannot be used
        /// insecurely.
        /// </summary>
        public static string ExtractDomain(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostDomain(connection, applyCredentials);
        }

        public static string ExtractHostName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            // The host is formatted for ad hoc variables against the (possibly prepared) entry.
            return VariableManager.FormatAddhoc(ConnectionTypeManager.GetHost(connection), false, connection);
        }

        /// <summary>
        /// Same rules as ExtractCredentials, but failures give null instead of an empty object.
        /// </summary>
        public static string ExtractPassword(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostPassword(connection, applyCredentials);
        }

        public static string ExtractSerial(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // SelectSerial returns a serial only when exactly one non-blank line is present.
            string tmpReturn = SelectSerial(connection.Name, connection.DataEntry.SoftwareSerials);

            if (string.IsNullOrEmpty(tmpReturn))
            {
                return null;
            }

            return tmpReturn;
        }

        public static string ExtractUrl(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                // The URL is prepared without credentials, even when applyCredentials is true.
                connection = ConnectionManager.ExtractData(connection, false, false);

                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetUrl(connection);
        }

        public static string ExtractUserName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostUserName(connection, applyCredentials);
        }

        public static void FocusConnection(Connection currentConnection)
        {
            if (currentConnection == null)
            {
                return;
            }

            OpenedConnectionManager.Focus(currentConnection.ID, currentConnection.ConnectionType, currentConnection.GroupMain);
        }

        /// <summary>
        /// Finds a name for a copy that no entry of the same type uses in the destination group.
        /// Folders compare by parent group name, other entries by Group. Increment mode bumps the
        /// last number in the name. Suffix mode appends the suffix, then the suffix with a counter
        /// from 2. Example with suffix " - Copy": "Web" taken gives "Web - Copy", and if that is
        /// taken, "Web - Copy (2)".
        /// </summary>
        public static string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup, ConnectionEngine engine = null)
        {
            if (engine == null)
            {
                // A null engine means the current UI engine.
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            string tmpNewName = connectionName;

            int connectionNameCount = 1;

            Connection[] connections = engine.ConnectionsCache.Where(x => (connectionType == ConnectionType.GroupConnection ? x.ParentGroupName : x.Group) == destinationGroup).ToArray();

            while (connections.Count(x => x.Name == tmpNewName && x.ConnectionType == connectionType) > 0)
            {
                if (OptionManager.Options.DuplicateEntrySuffixMethod == DuplicateEntrySuffixMethod.Increment)
                {
                    tmpNewName = NextIncrementalName(tmpNewName);
                }
                else //Method.suffix
                {
                    if (connectionNameCount == 1)
                    {
                        // The suffix is expanded for environment variables on each attempt.
                        tmpNewName = String.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));

                        ++connectionNameCount;
                    }
                    else
                    {
                        tmpNewName = String.Format("{0}{1} ({2})", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix), connectionNameCount++);
                    }
                }
            }

            return tmpNewName;
        }

        public static string FormatCopyName(Connection connection, string destinationGroup, ConnectionEngine engine = null)
        {
            return FormatCopyName(connection.Name, connection.ConnectionType, destinationGroup, engine);
        }

        /// <summary>
        /// Method to format duplicated connection label based on format options
        /// </summary>
        /// <param name="connectionName">Connection to duplicate</param>
        /// <returns>Duplicated connection label with suffix</returns>
        public static string FormatDuplicateConnectionLabel(string connectionName)
        {
            return String.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));
        }

        /// <summary>
        /// Returns an array snapshot of the descriptors for the item kind; an unknown kind gives an
        /// empty array.
        /// </summary>
        public static IConnectionTypeDescriptor[] GetDescriptors(ItemTypeEnum itemTypeEnum)
        {
            switch (itemTypeEnum)
            {
                case ItemTypeEnum.Session:
                    return ConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Contact:
                    return ContactTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Credential:
                    return CredentialTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Document:
                    return DocumentTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Group:
                    return GroupConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.DataEntry:
                    return DataEntryConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Tool:
                    return SessionToolTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Sync:
                    return SyncTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.VPN:
                    return VPNManager.Descriptors.ToArray();
                default:
                    return new IConnectionTypeDescriptor[] { };
            }
        }

        /// <summary>
        /// Method called to count both data entry and session
        /// </summary>
        /// <param name="connectionItems">List of connection item to scan</param>
        /// <returns>The amount of increment found</returns>
        public static int GetEntryCount(Connection[] connectionItems)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(connectionItems))
            {
                return 0;
            }

            // Session, data entry and credential entries count; folders and other kinds do not.
            return
            connectionItems.Count(connection =>
                ConnectionDefinitionManager.IsSessionType(connection, true)
                || ConnectionDefinitionManager.IsDataEntryType(connection, true)
                || ConnectionDefinitionManager.IsCredentialType(connection, true));
        }

        /// <summary>
        /// Get group name from connection
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public static string GetGroupName(object selectedItem)
        {
            // Anything that is not an entry gives null.
            if(!(selectedItem is Connection connection))
            {
                return null;
            }

            return connection.GroupMain;
        }

        /// <summary>
        /// Unique, non-empty group tabs in the order first seen. A null engine means the current UI
        /// engine.
        /// </summary>
        public static string[] GetGroupTabs(ConnectionEngine engine)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            List<string> groupTabs = new List<string>();

            foreach (Connection connection in engine.ConnectionsCache)
            {
                if (!string.IsNullOrEmpty(connection.GroupTab) && groupTabs.IndexOf(connection.GroupTab) < 0)
                {
                    groupTabs.Add(connection.GroupTab);
                }
            }

            return groupTabs.ToArray();
        }

        /// <summary>
        /// Get ID from connection
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public static string GetId(object selectedItem)
        {
            if (!(selectedItem is Connection connection))
            {
                return null;
            }

            return connection.ID.ToString();
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessageOpenSession(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.Events.OpenCommentPrompt)
            {
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
            }

            return null;
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
        {
            // The browser extension variant reports a cancel through the out flag instead of
            // throwing. Locals are used because an out parameter cannot be captured inside the
            // lambda run on the UI thread.
            bool c = false;

            OpenSessionComment prompt = null;

            ThreadManager.Invoke(() =>
            {
                if (connection != null)
                {
                    if (connection.Events.OpenCommentPromptOnBrowserExtensionLink)
                    {
                        Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameFormatted, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

                        if (!ctlLogOpenSession.Canceled)
                        {
                            prompt = new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                        }
                        else
                        {
                            c = true;
                        }
                    }
                }
            });

            cancel = c;
            return prompt;
        }

        public static OpenSessionComment GetMessagePasswordRevealed(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Prompts when the entry asks for a comment on credential viewing; a cancel throws
            // UserCancelConnectionException.
            if (connection.Events.CredentialViewedPrompt)
            {
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }

            }

            return null;
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessagePasswordViewed(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var credentialConnectionId = connection.CredentialConnectionID;
            Connection credentialConnection = null;


            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                // Data entries carry their own credential links: the credential link when a
                // credential type is present, otherwise the send-keys link.
                if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.CredentialConnection))
                {
                    credentialConnectionId = connection.DataEntry.CredentialConnectionID;
                }
                else if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.SendKeys))
                {
                    credentialConnectionId = connection.DataEntry.SendKeyCredentialConnectionID;
                }
            }

            if (!string.IsNullOrEmpty(credentialConnectionId))
            {
                credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
            }


            if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString))
            {
                var result = PrivateConnectionManager.FindConnectionIDByName(connection.CredentialPrivateVaultSearchString, ConnectionType.Credential);
                credentialConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(result?.GetConnectionID());
            }

            if (credentialConnection != null)
            {
                if (!connection.Events.CredentialViewedPrompt && !credentialConnection.Events.CredentialViewedPrompt)
                {
                    return null;
                }

                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(credentialConnection.NameFormatted, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
            }
            else if (connection.Events.CredentialViewedPrompt)
            {
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
            }

            return null;
        }

        /// <summary>
        /// Expands multi-group entries into one copy per group; a null or empty input gives null.
        /// </summary>
        public static Connection[] GetProcessedMultiGroups(IEnumerable<Connection> connectionList)
        {
            return ProcessMultiGroups(connectionList);
        }

        public static void InvokeConnectionChanged()
        {
            CurrentConnectionChanged?.Invoke();
        }

        /// <summary>
        /// Excluded by the options or by the data source settings; missing settings exclude
        /// nothing.
        /// </summary>
        public static bool IsExcludedType(string typeID)
        {
            if (OptionManager.Options.IsExludedType(typeID))
            {
                return true;
            }

            return EngineCurrencyManager.DataSourceEngine.DataSourceSettings?.IsExludedType(typeID) ?? false;
        }

        #endregion

		/// <summary>
		/// Unsupported descriptors count as excluded as well.
		/// </summary>
		public static bool IsExcludedType(IConnectionTypeDescriptor descriptor)
		{
			if (OptionManager.Options.IsExludedType(descriptor.TypeID) || !descriptor.IsSupported)
			{
				return true;
			}

			Business.DataSourceSettings dataSourceSettings = EngineCurrencyManager.DataSourceEngine.DataSourceSettings;
			if ((dataSourceSettings != null) && dataSourceSettings.IsExludedType(descriptor.TypeID))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A group is refused when it lies inside, or equals, the group of any of badGroups.
		/// Example with a bad group "A\B": "A\B\C;" starts with "A\B\" and "A\B;" starts with
		/// "A\B;", so both are refused, while "A\BC" is allowed.
		/// </summary>
		public static bool IsGroupAllowed(string group, List<Business.Connection> badGroups)
		{
			string groupPlus = group + ";";

			if (badGroups.Any((Business.Connection g) => { return groupPlus.StartsWith(g.Group + "\\"); }))
			{
				return false;
			}

			if (badGroups.Any((Business.Connection g) => { return groupPlus.StartsWith(g.Group + ";"); }))
			{
				return false;
			}

			return true;
		}

		public static bool IsPuttyDefaultPort(Business.Connection connection)
		{
			if (connection.Putty == null)
				return true;

			// A missing Putty section or port 0 is always default; port 22 is default for SubMode
			// 2 and 3, and 23 for SubMode 1.
			if ((connection.Putty.Port == 0) || ((connection.SubMode == 0) && (connection.Putty.Port == 0)) || ((connection.SubMode == 2) && (connection.Putty.Port == 22)) || (connection.SubMode == 3 && connection.Putty.Port == 22) || (connection.SubMode == 1 && connection.Putty.Port == 23))
			{
				return true;
			}

			return false;
		}

		public static bool IsVPNType(string connectionID, bool checkForTemplate = true)
		{
			// The entry is looked up in the data source engine; what IsVPNType does with an entry
			// that is not found is decided there.
			Business.Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
			return ConnectionDefinitionManager.IsVPNType(connection);
		}

		public static void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource)
		{
			// Loads the offline settings only when the engine has none; a null engine is ignored.
			if (dataSource?.Engine == null || dataSource.Engine.HasDataSourceSettings)
			{
				return;
			}

			dataSource.Engine.DataSourceSettings = OfflineManager.GetDataSourceSettings(dataSource.Engine);
		}

		/// <summary>
		/// Logs off on the UI thread. The data source logs off, the manager is marked not ready and
		/// a new random loaded ID forces a reload at the next load. IsInLogOffState is true only
		/// during the view refresh, which makes RefreshConnections reset the engine instead of
		/// loading; the finally clears the flag even if the refresh throws.
		/// </summary>
		public static void Logoff()
		{
			ThreadManager.Invoke(() =>
			{
				DataSource.Logoff(true);

				IsReady = false;
				LoadedDataSourceID = Guid.NewGuid();

				IsInLogOffState = true;

				try
				{
					UIService.RefreshView();
				}
				finally
				{
					IsInLogOffState = false;
				}
			});
		}

		public static Business.Connectors.Results.ConnectionResult OpenConnection(Business.Connection connection, OpenConnectionMode mode = OpenConnectionMode.Default)
		{
			return OpenConnection(connection, new Business.OpenConnectionParameter(mode));
		}

		/// <summary>
		/// Opens one entry and returns the connector result, or null when a check refuses or the
		/// entry is run as an action. The work is done on a clone, so the caller's entry is not
		/// changed. Order: open mode, status and session recording checks, filter, action types,
		/// transformation, connector lookup, already-opened check, Prepare, jump host, comment
		/// prompt, VPN, password resolution, connect, logging and opened-session tracking. A
		/// cancelled comment prompt throws UserCancelConnectionException.
		/// </summary>
		public static Business.Connectors.Results.ConnectionResult OpenConnection(Business.Connection connection, Business.OpenConnectionParameter parameter, Forms.IForm undockedWindow = null)
		{
			if ((connection == null) || (parameter == null))
			{
				return null;
			}

			connection = connection.Clone(true);
			OpenConnectionMode newMode = parameter.Mode;
			// The open mode may change here: a credential prompt answered by this client switches
			// to Normal, and a cancelled prompt stops the open.
			if (!ApplyOpenConnectionMode(connection, ref newMode))
			{
				return null;
			}

			parameter.Mode = newMode;

			// Opens run before the data source has loaded skip the status and session recording
			// checks and are not logged.
			if (!parameter.IsBeforeDataSourceLoad)
			{
				// Document previews skip the status check.
				if (!ConnectionDefinitionManager.IsDocumentType(connection) || parameter.Mode != OpenConnectionMode.Preview)
				{
					if (!ConnectionStatusUIManager.ProcessStatus(connection))
					{
						return null;
					}
				}

				if (ConnectionTypeManager.SupportSessionRecording(connection.ConnectionType, connection.ConnectionSubType))
				{
					SessionRecordingMode sessionRecordingMode = SessionRecordingManager.ResolveSessionRecordingMode(connection);
					// A session that requires recording cannot open when recording is unsupported.
					if (!SessionRecordingManager.SupportSessionRecording)
					{
						if ((sessionRecordingMode == SessionRecordingMode.Required) || (sessionRecordingMode == SessionRecordingMode.RequiredAndLog))
						{
							UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedFromThisApplication);
							return null;
						}
					}

					// External opens cannot record: they are refused when recording is required
					// and otherwise run with recording switched off.
					if (!connection.OpenEmbedded || (parameter.Mode == OpenConnectionMode.External))
					{
						if ((sessionRecordingMode == SessionRecordingMode.Required) || (sessionRecordingMode == SessionRecordingMode.RequiredAndLog))
						{
							UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedExternally);
							return null;
						}

						connection.Recording.Mode = SessionRecordingMode.None;
					}
				}
			}

			if (OptionManager.Options.ClearFilterOnOpenConnection && (UIService.FrmMain != null))
			{
				UIService.FrmMain.Filter = string.Empty;
				UIService.FrmMain.ApplyFilter();

				if (OptionManager.Options.AutoFocusTabOnItemSelect)
				{
					UIService.FrmMain.SelectConnections(new Business.Connection[1] { connection });
				}
			}

			FilterManager.AddFilter(FilterManager.Filter);

			// Action, special, group and Selenium job entries are executed by ActionService and
			// return no result.
			if ((connection.ConnectionType == ConnectionType.Action) || (connection.ConnectionType == ConnectionType.Special) || (connection.ConnectionType == ConnectionType.Group) || (connection.ConnectionType == ConnectionType.SeleniumJob))
			{
				ActionService.ExecuteEntry(connection, parameter.Mode);
				return null;
			}

			if ((connection.ConnectionType == ConnectionType.MacroScript))
			{
				// Macro scripts with a parent or a jump command run as macros; other macro scripts
				// continue as normal entries.
				if (connection.Parent != null || connection.JumpCommand.IsJump)
				{
					ActionService.ExecuteMacroScript(connection.Parent, connection, ExecuteMacroScriptMode.Normal);
					return null;
				}
			}

			connection = TransformConnection(connection);

			if (!ConnectionTypeManager.IsPlatformSupported(connection.ConnectionType, connection.ConnectionSubType))
			{
				return null;
			}

			Business.ConnectionConnectorDescriptor descriptor = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
			if (descriptor == null)
			{
				return null;
			}

			// The user may decline opening an entry that the log shows as already opened
			// elsewhere.
			if (!CheckAlreadyOpened(connection))
			{
				return null;
			}

			string credentialConnectionID = connection.CredentialConnectionID;
			// copy is false because the entry is already a clone. The alternate host is resolved
			// now unless it must wait until after the VPN, the VPN is skipped in WithoutVPN mode,
			// and override credentials are not applied in prompt modes.
			connection = Prepare(connection, true, !connection.AlternalteHostVPNBefore, !(parameter.Mode == OpenConnectionMode.WithoutVPN), false, !IsPromptMode(parameter.Mode));

			if (connection == null)
			{
				return null;
			}

			Business.Connectors.Results.ConnectionResult result;
			// When a jump host handles the open, result already holds the jump host session and
			// the connector steps below are skipped.
			bool jump = PrepareJumpConnection(connection, parameter, out result);

			if (!EventManager.ExecuteOnConnectionInit(connection))
			{
				return null;
			}

			Business.OpenSessionComment comment = null;
			// Jump opens do not ask for the opening comment.
			if (!jump)
			{
				comment = GetMessageOpenSession(connection);
			}

			Business.VpnResult vpnResult = null;
			if (parameter.Mode != OpenConnectionMode.WithoutVPN && !jump)
			{
				// CheckOpenVPN may ping, detect adapters or ask the user before the VPN is opened.
				if (CheckOpenVPN(connection, ref vpnResult))
				{
					LogManager.LogDebug("OpenConnection: Opening VPN", DebugLevel.Verbose);
					vpnResult = VPNManager.OpenVPN(connection, parameter);
					LogManager.LogDebug("OpenConnection: Opened VPN", DebugLevel.Verbose);

					if (vpnResult != null)
					{
						// The port is read before Host is replaced and written back afterwards, so
						// the forced localhost keeps the entry's original port.
						if ((vpnResult.ForceLocalhost == DefaultBoolean.True) || (vpnResult.ForceLocalhost == DefaultBoolean.Default && OptionManager.Options.ForceLocalhostWithDynamicPort == DefaultBoolean.True))
						{
							int originalConnectionPort = connection.HostPort;
							connection.Host = "localhost";
							connection.HostPort = originalConnectionPort;
						}
					}

					// Dynamic port variables are resolved after the VPN opened, as the VPN may
					// supply the port.
					connection = VariableManager.ResolveDynamicPortVariable(connection);

					if (connection.AlternalteHostVPNBefore)
					{
						if (!PrepareAlternateHost(connection))
						{
							return null;
						}
					}

					// A VPN that did not open asks whether to continue. The message depends on the
					// VPN application; No cancels the open.
					if ((vpnResult == null) || !vpnResult.Opened)
					{
						LogManager.LogDebug("OpenConnection: VPN Result is Null or not opened", DebugLevel.Verbose);
						string message = MsgResources.UnableToOpenVPNContinue;

						if ((connection.VPN.Application == VPNApplication.KeyChain) || (connection.VPN.Application == VPNApplication.SSHTunnel))
						{
							message = MsgResources.UnableToOpenCommunicationSessionContinue;
						}

						if ((connection.VPN.Application == VPNApplication.KeyChain) || (connection.VPN.Application == VPNApplication.AzureBastion))
						{
							message = MsgResources.UnableToOpenCommunicationSessionContinue;
						}

						if (UIService.ShowYesNoQuestionMessage(message) == DialogResult.No)
						{
							return null;
						}
					}
				}
			}

			ActionService.ResolvePasswords(connection);

			Business.Connectors.BaseConnector connector = descriptor.CreateConnector(connection, parameter.Mode);
			// Without a connector a normal open stops; a jump open continues with the jump host
			// result.
			if ((connector == null) && (!jump))
			{
				return null;
			}

			// Gateway preparation runs for jump opens as well.
			PrepareGateway(connection);
			if (!jump)
			{
				if (!EventManager.ExecuteOnBeforeConnect(connection, comment))
				{
					return null;
				}

				connector.ApplyOpenConnectionMode(connection, parameter.Mode);
				result = connector.Connect(connection, parameter.Mode, undockedWindow);

				if (result != null)
				{
					string message = BusinessResources.ConnectionDefaultMessage_OpenSession;

					if (connection.IsQuickConnect)
					{
						message = message + BusinessResources.ConnectionDefaultMessage_OpenSessionQuickConnect;
					}

					LogConnectionOpenedInfo logConnectionOpenedInfo = new LogConnectionOpenedInfo(connection, DataSourceID, connection.RepositoryID, message, connection.HostUserName, result.ID, credentialConnectionID);

					if (comment != null)
					{
						logConnectionOpenedInfo.Prompt = comment.Comment;
						logConnectionOpenedInfo.TicketNumber = comment.TicketNumber;
					}

					logConnectionOpenedInfo.OpenConnectionMode = parameter.Mode;
					// Close logging is supported when SupportLogClose finds an embedded or
					// external way to observe the session.
					logConnectionOpenedInfo.SupportClose = SupportLogClose(connection, result) != ConnectionLogCloseMode.None;

					// Embedded means an embedded entry not forced external, or an explicit
					// Embedded mode.
					if ((connection.OpenEmbedded && parameter.Mode != OpenConnectionMode.External) || parameter.Mode == OpenConnectionMode.Embedded)
					{
						logConnectionOpenedInfo.IsEmbedded = true;
					}

					if (connection.GoOfflineOnConnect)
					{
						LogManager.LogDebug("OpenConnection: Going Offline", DebugLevel.Verbose);
						OfflineManager.GoOffline(DataSource);
					}

					if (!parameter.IsBeforeDataSourceLoad)
					{
						LogManager.LogConnectionOpened(logConnectionOpenedInfo);
					}

					// Only results with a process or a custom result are tracked as opened
					// sessions.
					if ((result.Process != null) || (result is Business.Connectors.Results.CustomConnectionResult))
					{
						// With a VPN close mode or Teleport, the watcher does not get the VPN
						// result, so closing the session does not close the VPN through it.
						if ((connection.VPN.CloseMode == VPNCloseMode.VPN) || (connection.VPN.Application == VPNApplication.Teleport))
						{
							vpnResult = null;
						}

						OpenedConnectionManager.AddOpenedConnection(new Business.Connectors.Results.ConnectionWatcher(result, vpnResult, logConnectionOpenedInfo.TicketNumber));
					}
				}
			}

			// Every open that got this far is added to the recent list, including jump opens.
			MRUConnectionManager.Add(connection);

			if (UIService.FrmMain != null)
			{
				UIService.FrmMain.SetControlStates();
			}

			EventManager.ExecuteOnAfterConnect(connection);

			if (jump)
			{
				Jump(parameter, result);
			}

			if (result != null)
			{
				result.AfterConnect();
			}

			return result;
		}

		/// <summary>
		/// Opens several entries one after another and returns the last result. A confirmation is
		/// asked for when the count exceeds the configured warning threshold.
		/// </summary>
		public static Business.Connectors.Results.ConnectionResult OpenConnections(Business.Connection[] connectionList, Business.OpenConnectionParameter parameter)
		{
			if (ArrayUtils.IsNullOrEmpty(connectionList))
			{
				return null;
			}

			if (parameter.WarnOnMultipleOpen)
			{
				if (OptionManager.Options.MultiOpenConnectionWarning && connectionList.Length > OptionManager.Options.MultiOpenConnectionWarningCount)
				{
					if (!UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmOpenMultiSessions, connectionList.Length)))
					{
						return null;
					}
				}
			}

			if (parameter.Mode == OpenConnectionMode.JumpToDestination)
			{
				Business.Connection[] pathToProceed = PrepareOpenViaJump(connectionList);
				if (pathToProceed == null)
				{
					return null;
				}

				parameter.Mode = OpenConnectionMode.Normal;
				connectionList = pathToProceed;
			}

			Business.Connectors.Results.ConnectionResult result = null;

			foreach (Business.Connection connection in connectionList)
			{
				// Each entry gets its own copy of the parameter because OpenConnection changes its
				// Mode and Jump.
				Business.OpenConnectionParameter paramClone = parameter.Clone();
				result = OpenConnection(connection, paramClone);

				if (connectionList.Length > 1)
				{
					// The pause between entries is the configured interval times 1000, or 500 when
					// the interval is zero; it is also taken after the last entry when there are
					// several.
					int time = OptionManager.Options.BatchOpenWaitInterval * 1000;
					if (time == 0)
					{
						time = 500;
					}

					UIService.Sleep(time);
				}

				ApplicationManager.DoEvents();
			}

			return result;
		}

		/// <summary>
		/// Prepares copies of each entry. A null entry, or one whose alternate host selection is
		/// cancelled, becomes a null element at the same position.
		/// </summary>
		public static Business.Connection[] Prepare(Business.Connection[] connectionList, bool applyCredentials, bool applyAlternateHost, bool applyVPN, bool applyOverrideCredentials)
		{
			List<Business.Connection> result = new List<Business.Connection>();
			foreach (Business.Connection connection in connectionList)
			{
				Business.Connection newConnection = Prepare(connection, applyCredentials, applyAlternateHost, applyVPN, true, applyOverrideCredentials);
				result.Add(newConnection);
			}

			return result.ToArray();
		}

		/// <summary>
		/// A copy with its credentials and VPN resolved (not its alternate host).
		/// </summary>
		public static Business.Connection Prepare(Business.Connection connection)
		{
			return Prepare(connection, true, false, true);
		}

		/// <summary>
		/// Returns a prepared entry, or null when the entry is null, the user cancels alternate
		/// host selection or the bastion route fails. The order matters: overrides and host
		/// preparation run before credentials are resolved, credentials before the custom port and
		/// alternate host, and variables are applied last. With copy false, the passed entry itself
		/// is modified.
		/// </summary>
		public static Business.Connection Prepare(Business.Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Default)
		{
			if (connection == null)
			{
				return null;
			}

			if (copy)
			{
				connection = connection.Copy();
			}

			// Special entries lose their credential link unless this call is preparing override
			// credentials.
			if (connection.ConnectionType == ConnectionType.Special && !isOverrideCredentials)
			{
				connection.CredentialConnectionID = string.Empty;
			}

			if (applyVPN && connection.VPN.Mode == VPNMode.ApplyFromSource)
			{
				VPNManager.ApplyInheritedVPN(connection);
			}

			ConnectionOverrideManager.ApplyOverride(connection, OverrideMode.All, applyOverrideCredentials);

			HostTypeManager.PrepareHost(connection);

			if (applyCredentials)
			{
				CredentialTypeManager.PrepareCredentials(connection, connection.CredentialConnectionID, CredentialRepositoryDestination.Current, null, credentialResolveMode);
				// Teleport and KeyChain VPNs do not get VPN credentials resolved here.
				if ((connection.VPN.Application != VPNApplication.Teleport) && (connection.VPN.Application != VPNApplication.KeyChain))
				{
					CredentialTypeManager.PrepareCredentials(connection, connection.VPN.VPNCredentialConnectionID, CredentialRepositoryDestination.VPN, connection.VPN.PrivateVaultSearchString);
				}


				CredentialTypeManager.PrepareCredentials(connection, connection.RDP.GatewayCredentialConnectionID, CredentialRepositoryDestination.RDPGateway, connection.RDP.GatewayPrivateVaultSearchString);
				CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.CredentialConnectionID, CredentialRepositoryDestination.DataEntry, connection.DataEntry.PrivateVaultSearchString);
				CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.SendKeyCredentialConnectionID, CredentialRepositoryDestination.SendKeys);
				CredentialTypeManager.PrepareCredentials(connection, connection.Putty.ProxyCredentialConnectionID, CredentialRepositoryDestination.PuttyProxy);
			}

			int tmpPort;
			// A custom port is used only when it still parses as an integer after variable
			// replacement, and never for templates. Example: "33${x}" resolving to "3390" sets
			// HostPort to 3390; a non-numeric result leaves the port unchanged.
			if (!string.IsNullOrEmpty(connection.CustomPort) && !connection.IsTemplate && int.TryParse(VariableManager.ReplaceVariables(connection.CustomPort, connection, 0, true), out tmpPort))
			{
				connection.HostPort = tmpPort;
			}

			if (applyAlternate)
			{
				if (!PrepareAlternateHost(connection))
				{
					return null;
				}
			}

			PrepareDefaultOptions(connection);

			PreparePrivateKey(connection);

			PrepareDomainOverride(connection);

			PrepareUserNameFormat(connection);

			if (applyVPN)
			{
				if (connection.VPN.Application == VPNApplication.WaykBastion && !PrepareWaykBastionVPN(connection))
				{
					return null;
				}
			}

			// The typing macro is restored to its unresolved text after variables are applied to
			// the rest of the entry.
			string typingMacroUnresolved = connection.Events.AfterConnectionTypingMacro;
			Business.Connection resultConnection = VariableManager.ApplyVariables(false, false, connection);
			resultConnection.Events.AfterConnectionTypingMacro = typingMacroUnresolved;
			resultConnection.IsPrepared = true;

			return resultConnection;
		}

		/// <summary>
		/// Loads or refreshes the engine's data source and returns whether the view should be
		/// rebuilt. StayDisconnected returns true without loading, and during logoff the engine is
		/// only reset. A migration of the data source triggers a second load. Connection images
		/// reload only when a refresh is needed. Analytics are sent once per newly loaded data
		/// source.
		/// </summary>
		public static bool RefreshConnections(ConnectionEngine engine = null)
		{
			if (DataSourceManager.StayDisconnected)
			{
				return true;
			}

			if (engine == null)
			{
				// A null engine means the data source engine, not the UI engine.
				engine = EngineCurrencyManager.DataSourceEngine;
			}

			BaseConnectionDataSource personalDataSource = engine.DataSource;

			if (IsInLogOffState)
			{
				engine.Reset(true, true, true);
				return true;
			}

			bool refresh = LoadConnections(personalDataSource);
			if (engine.HasRootConnection && MigrationConnectionManager.MigrateDataSource(engine))
			{
				refresh = LoadConnections(personalDataSource);
			}

			if (refresh)
			{
				using (DebugStopwatchManager.Create("ConnectionManager.RefreshConnections - LoadConnectionImages"))
				{
					ImageManager.LoadConnectionImages();
				}
			}

			RefreshDatasourceID(engine);

			if (IsReady && (personalDataSource != null))
			{
				if (personalDataSource.ID != currentDataSourceID)
				{
					currentDataSourceID = personalDataSource.ID;

					AnalyticsManager.AddDataSourceEvent(personalDataSource.GetEventInfo(engine.Stats.ItemCount));

					AnalyticsManager.SendOpenedConnectionEvents();
				}
			}

			// Pending offline synchronisation also asks the caller to refresh.
			return refresh || OfflineManager.IsSyncingChanges;
		}

		/// <summary>
		/// A null entry refreshes everything. A child entry refreshes through its parent and is
		/// then looked up again by ID and group, because the reload may replace the objects.
		/// </summary>
		public static Business.Connectors.Results.RefreshConnectionResult RefreshConnections(Business.Connection connection)
		{
			if (connection == null)
			{
				bool r = RefreshConnections();
				return new Business.Connectors.Results.RefreshConnectionResult(r);
			}

			if (connection.Parent != null)
			{
				var result = RefreshConnections(new Business.Connection[] { connection.Parent });
				return new Business.Connectors.Results.RefreshConnectionResult(result.HasRefreshed, EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID, connection.GroupMain));
			}
			else
			{
				return RefreshConnections(new Business.Connection[] { connection });
			}
		}

		/// <summary>
		/// Refreshes once, then maps each entry to its reloaded object by ID and GroupMain. Virtual
		/// folders are kept as given; entries no longer found are left out.
		/// </summary>
		public static Business.Connectors.Results.RefreshConnectionResult RefreshConnections(Business.Connection[] connectionList)
		{
			bool isrefreshed = RefreshConnections();

			List<Business.Connection> connectionsID = new List<Business.Connection>();
			foreach (Business.Connection connection in connectionList)
			{
				if (connection.ConnectionType == ConnectionType.Group && connection.GroupDetails.IsVirtual)
				{
					connectionsID.Add(connection);
				}
				else
				{
					Business.Connection id = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID, connection.GroupMain);
					if (id != null)
					{
						connectionsID.Add(id);
					}
				}
			}

			var result = new Business.Connectors.Results.RefreshConnectionResult(isrefreshed, connectionsID.ToArray());

			return result;
		}

		public static void RefreshDatasourceID(ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = EngineCurrencyManager.CurrentUIEngine;
			}

			// Entries are stamped with the current DataSource's ID, whichever engine is passed.
			engine.ConnectionsCache.Where(c => c != null && c.DataSourceID != DataSource.ID).ForEach(c =>
			{
				c.DataSourceID = DataSource.ID;
			});
		}

		/// <summary>
		/// Refreshes the settings of the engine's data source and applies their policies. An
		/// unreachable data source, or a refused policy, stops this with
		/// UserCancelConnectionException.
		/// </summary>
		public static void RefreshDataSourceSettings(ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = DataSource.Engine;
			}

			GoOfflineIfDataSourceIsNotAvailable(engine);
			LoadDataSourceSettingsFromDataSource(engine);
			DataSourceManager.ProcesDataSourceSettingsPolicies(engine);
		}

		/// <summary>
		/// Replaces the last ordinal occurrence of match. Example: ("a1b1", "1", "2") gives "a1b2".
		/// An empty value or match, or no occurrence, returns the value unchanged; a null
		/// replacement removes the match.
		/// </summary>
		public static string ReplaceLast(this string value, string match, string replacement)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(match))
				return value;
			if (replacement == null)
				replacement = string.Empty;
			int place = value.LastIndexOf(match, StringComparison.Ordinal);

			if (place < 0)
				return value;

			return value.Substring(0, place) + replacement + value.Substring(place + match.Length, value.Length - place - match.Length);
		}

		/// <summary>
		/// Drops every cache tied to the data source (connection, group info, role and synchroniser
		/// caches) and forces the next load to be a reload. A null data source means the current
		/// one.
		/// </summary>
		public static void ResetCache(BaseConnectionDataSource dataSource = null)
		{
			LoadedDataSourceID = Guid.NewGuid();

			if (dataSource == null)
			{
				dataSource = DataSource;
			}

			dataSource.ResetConnectionCache();
			GroupInfoManager.ResetCache();
			RoleManager.ResetCache();
			SyncTypeManager.Reset();
		}

		public static void ResetServerInfo()
		{
			DataSource.ResetServerInfoCache();
		}

		/// <summary>
		/// Replaces the engine entries with the given ones and asks the current data source to
		/// restore them. A null engine means the UI engine.
		/// </summary>
		public static void RestoreConnections(Business.Connection[] newConnections, ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = EngineCurrencyManager.CurrentUIEngine;
			}

			engine.Reset(true, true, true);
			DoSetConnections(DataSource, newConnections);

			DataSource.RestoreConnections(newConnections);
		}

		/// <summary>
		/// Saves an edited or new entry. A trimmed name replaces the original only when the trimmed
		/// name is not empty. The destination may redirect to the private vault unless
		/// skipDataSourceDestination is set. Offline, the edit is recorded for synchronisation and
		/// nothing else happens here. An expired subscription stops the save with a message.
		/// </summary>
		public static void SaveConnection(BaseConnectionDataSource connectionDataSource, Business.Connection connection, Business.Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Current, bool refreshTreeWhenOffline = true, bool skipDataSourceDestination = false)
		{
			if (connection == null)
			{
				return;
			}

			string strNameTrim = connection.Name.Trim();
			if (!string.IsNullOrEmpty(strNameTrim))
			{
				connection.Name = strNameTrim;
			}

			if (!skipDataSourceDestination)
			{
				switch (destination)
				{
					case ConnectionDataSourceDestination.Current:
						if (PrivateConnectionManager.IsCurrent)
						{
							connectionDataSource = PrivateConnectionManager.PrivateDataSource;
						}
						break;

					case ConnectionDataSourceDestination.Private:
						connectionDataSource = PrivateConnectionManager.PrivateDataSource;
						break;
				}
			}

			ConnectionEngine engine = connectionDataSource.Engine;

			if (OfflineManager.IsOffline)
			{
				SaveOfflineEdit(engine, connection, refreshTreeWhenOffline);
				return;
			}

			if (connectionDataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return;
			}

			// Creation stamps are set only when CreatedBy is empty and the engine does not know
			// the entry; an entry already in the engine with an empty CreatedBy gets no stamp. A
			// set CreatedBy means an edit, which gets update stamps.
			if (string.IsNullOrEmpty(connection.CreatedBy))
			{
				Business.Connection existingConnection = engine.FindConnection(connection.ID);

				if (existingConnection == null)
				{
					connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
					connection.CreationDateTime = DateTime.UtcNow;
				}
			}
			else
			{
				connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
				connection.UpdateDateTime = DateTime.UtcNow;
			}

			DoSaveConnection(connection, original, connectionDataSource);
			// Not new, so an existing attachment of the same subtype is deleted before the new one
			// is saved.
			DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, connectionDataSource);
			OpenedConnectionManager.UpdateConnectionInfo(connection);
			ReSortConnections();
		}

		/// <summary>
		/// Returns the only non-blank line of serials, untrimmed; zero lines or more than one give
		/// null.
		/// </summary>
		public static string SelectSerial(string connectionName, string serials)
		{
			string[] serial = StringUtils.SplitLines(serials);

			List<string> cleanSerial = new List<string>();
			foreach (string s in serial)
			{
				if (!string.IsNullOrEmpty(s.Trim()))
					cleanSerial.Add(s);
			}

			if (cleanSerial.Count == 0)
			{
				return null;
			}
			if (cleanSerial.Count == 1)
			{
				return cleanSerial[0];
			}
			else
			{
				return null;
			}
		}

        #region Operations

        /// <summary>
        /// Applies the option defaults to a new entry. SSH, Telnet, RDPConfigured and PowerShell
        /// open embedded; PowerShell also gets SubMode 0. A null entry is ignored.
        /// </summary>
        public static void SetDefaultOptions(Connection connection, ConnectionType type)
        {
            if (connection == null)
                return;

            connection.Ftp.Application = OptionManager.Options.DefaultFtpApplication;
            connection.LogMeIn.WebBrowserApplication = OptionManager.Options.DefaultLogMeInApplication;
            connection.VNC.VNCType = OptionManager.Options.DefaultVNCApplication;
            connection.WebBrowserApplication = OptionManager.Options.DefaultWebBrowserApplication;
            connection.OpenEmbedded = OptionManager.Options.DefaultOpenEmbedded;
            connection.UsesSerialPorts = false;
            connection.RDP.RedirectDirectX = false;
            connection.RDP.NetworkLevelAuthentication = true;
            connection.RDP.VideoPlaybackMode = RDPVideoPlaybackMode.Local;

            connection.VNC.VNCEmbeddedType = VNCEmbeddedType.VNC;

            if (type == ConnectionType.SSHShell || type == ConnectionType.Telnet || type == ConnectionType.RDPConfigured)
            {
                connection.DisplayMode = ConnectionDisplayMode.Embedded;
            }

            if (type == ConnectionType.PowerShell)
            {
                connection.SubMode = 0;
                connection.DisplayMode = ConnectionDisplayMode.Embedded;
            }

            connection.DesktopComposition = false;

            if (type == ConnectionType.IntelAMT)
            {
                connection.Tools.IntelAMTIsSupported = true;
            }

            // A new folder takes new entries until its "Allow add entry in group" is cleared.
            if (type == ConnectionType.Group)
            {
                connection.GroupDetails.AllowAddEntryInGroup = true;
            }
        }

        /// <summary>
        /// Sort connections
        /// </summary>
        /// <param name="x">First connection</param>
        /// <param name="y">Second connection</param>
        /// <returns>and integer</returns>
        public static int SortConnection(Connection x, Connection y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x.ID == y.ID && x.GroupMain == y.GroupMain)
            {
                return 0;
            }

            if (!x.GroupMain.IsNullOrEmpty() && y.GroupMain.IsNullOrEmpty())
            {
                return -1;
            }
            if (!y.GroupMain.IsNullOrEmpty() && x.GroupMain.IsNullOrEmpty())
            {
                return 1;
            }

            // Group
            var r = String.Compare(StringUtils.NullToEmpty(x.GroupMain), StringUtils.NullToEmpty(y.GroupMain), StringComparison.CurrentCultureIgnoreCase);
            if (r != 0)
            {
                return r;
            }

            if (x.SortPriority != y.SortPriority)
            {
                // The operands are swapped for a descending order. Example: x priority 2, y
                // priority 1 gives 1.CompareTo(2) = -1, so x sorts first.
                return y.SortPriority.CompareTo(x.SortPriority);
            }

            string xName = x.NameFormatted;
            if (xName.IsNullOrEmpty())
            {
                xName = x.TemplateName;
            }

            string yName = y.NameFormatted;
            if (yName.IsNullOrEmpty())
            {
                yName = y.TemplateName;
            }

            if (OptionManager.Options.UseDefaultSort)
            {
                r = String.Compare(StringUtils.NullToEmpty(xName), StringUtils.NullToEmpty(yName), StringComparison.CurrentCultureIgnoreCase);
                return r;
            }


            r = AlphaNumericComparator.Compare(StringUtils.NullToEmpty(xName), StringUtils.NullToEmpty(yName));

            return r == 0 ? x.ConnectionType.CompareTo(y.ConnectionType) : r;
        }

        
        #endregion

        #region Methods

        /// <summary>
        /// Tells how the close of a session can be logged. An embedded session still open uses the
        /// embedded support of its type. A living external process other than this application uses
        /// the external support. Excluded entries, null arguments and every other case give None.
        /// </summary>
        public static ConnectionLogCloseMode SupportLogClose(Connection connection, ConnectionResult connectionResult)
        {
            if (connection == null || connectionResult == null || connection.ExludeFromOpenedSession)
            {
                return ConnectionLogCloseMode.None;
            }

            EmbeddedConnectionResult embedded = connectionResult as EmbeddedConnectionResult;
            if (embedded != null && embedded.IsClosed == false)
            {
                return ConnectionTypeManager.SupportLogCloseEmbedded(connection.ConnectionType, connection.ConnectionSubType);
            }

            // Process members can throw, for example when the process cannot be inspected; the
            // error is logged and None is returned.
            try
            {
                if (connectionResult.Process != null && !connectionResult.Process.HasExited && connectionResult.Process.Id != SystemManager.Process.Id)
                {
                    return ConnectionTypeManager.SupportLogCloseExternal(connection.ConnectionType, connection.ConnectionSubType);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            return ConnectionLogCloseMode.None;
        }

        public static void UpdateDocument(Connection connection, string path)
        {
            // An empty path changes nothing.
            if (path.IsNullOrEmpty())
            {
                return;
            }

            // The size in bytes that the document pages show.
            connection.Document.Size = path.GetFileSize();

            // Folder documents, and documents that keep their content in the entry, store the file
            // bytes inline and are saved straight away.
            if (connection.Document.DocumentType == DocumentConnectionType.Folder || connection.Document.DocumentDataMode == DocumentDataMode.EmbeddedDataInConnection)
            {
                connection.Document.Data = FileUtils.ReadAllBytes(path);
                connection.Document.Filename = System.IO.Path.GetFileName(path);
                LogManager.LogDocumentUpdated(connection);
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                return;
            }
            else
            {
                // The attachment is stored under the Document subtype that the document manager reads.
                global::RemoteDesktopManager.AddOn.EmbeddedDataInfo dataInfo = new global::RemoteDesktopManager.AddOn.EmbeddedDataInfo(path, AttachmentManager.ToPrivateAttachmentTypeString(PrivateAttachmentType.Document));
                // For any other document type, the filename is updated and the entry saved only
                // when the attachment save succeeds and the entry is a Document. Only the mode that
                // opens the attachment keeps just the file name; the others open the full path.
                if (ConnectionManager.DoSaveConnectionPrivateAttachment(connection, dataInfo, ConnectionManager.DataSource) && connection.ConnectionType == ConnectionType.Document)
                {
                    string filename = System.IO.Path.GetFileName(path);
                    connection.Document.Filename = connection.Document.DocumentDataMode == DocumentDataMode.EmbeddedDataInAttachment ? filename : path;
                    LogManager.LogDocumentUpdated(connection);
                    ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                }
            }
        }

        /// <summary>
        /// Merges an incremental result into the engine list according to each entry's
        /// IntelligentCacheAction. When the list is empty and every entry is Noop, entries are
        /// collected and added in bulk instead of merged one by one. Shared templates go to the
        /// templates and the root to the engine, both kept out of the list. The merged list is then
        /// filtered as in LoadConnections and the root is ensured. Connection.IsLoading stays true
        /// throughout and is reset in the finally.
        /// </summary>
        internal static void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true)
        {
            try
            {
                ConnectionEngine engine = dataSource.Engine;

                Connection.IsLoading = true;
                using (DebugStopwatch timer = DebugStopwatchManager.Create(nameof(PrepareConnectionList)))
                {
                    // In merge mode this only filters when offline; online, the list is filtered
                    // after the merge.
                    connectionList = ConnectionManager.PrepareConnectionList(dataSource, connectionList, true);
                }

                if (connectionList == null || connectionList.Length == 0)
                {
                    return;
                }

                // Ordering by action, then ID, puts all copies of an entry together. Among
                // multi-group copies, the one whose GroupMain is the first group comes first, so
                // it is the one registered in the ID set and merged to the offline store.
                Connection[] ordered = connectionList.OrderBy(c => c.IntelligentCacheAction).ThenBy(c => c.ID).ThenBy(c => c.Groups.Length > 1 && c.GroupMain == c.Groups[0] ? 0 : 1).ToArray();

                // Bulk mode needs both an empty engine list and only Noop entries.
                bool forceAddToList = engine.InternalConnectionList.Count == 0 && ordered.All(c => c.IntelligentCacheAction == IntelligentCacheAction.Noop);

                HashSet<Guid> ids = new HashSet<Guid>();
                List<Connection> test = new List<Connection>();
                List<Connection> offline = new List<Connection>();

                using (DebugStopwatch loop = DebugStopwatchManager.Create("Loop"))
                {
                    Dictionary<Guid, List<Connection>> connectionListTarget = null;

                    using (DebugStopwatch mergeTimer = DebugStopwatchManager.Create("Merge With List", loop, false, false))
                    using (DebugStopwatch mergeContainsTimer = DebugStopwatchManager.Create("Merge With List - Contains", loop, false, false))
                    using (DebugStopwatch offlineMergeTimer = DebugStopwatchManager.Create("OfflineManager.Merge", loop, false, false))
                    using (DebugStopwatch migrateConnectionTimer = DebugStopwatchManager.Create("Migrate Connection", loop, false, false))
                    using (DebugStopwatch initializeTimer = DebugStopwatchManager.Create("Initialize", loop, false, false))
                    {
                        foreach (Connection connection in ordered)
                        {
                            if (connection == null) continue;

                            // Only unchanged (Noop) entries are migrated and initialised here.
                            if (connection.IntelligentCacheAction == IntelligentCacheAction.Noop)
                            {
                                migrateConnectionTimer.Run(false);
                                MigrationConnectionManager.MigrateConnection(dataSource, connection);
                                migrateConnectionTimer.Pause();

                                initializeTimer.Run(false);
                                connection.Initialize();
                                // An expired entry with meta information and the default status
                                // gets a fixed status value.
                                if (connection.HasMetaInformation && connection.IsExpired && ConnectionStatusManager.IsDefault(connection))
                                {
                                    connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                                }

                                if (connection.CreatedBy.IsNullOrEmpty())
                                {
                                    connection.CreatedBy = UIResources.lblUnknown;
                                }

                                initializeTimer.Pause();
                            }

                            if (connection.SharedTemplate)
                            {
                                offlineMergeTimer.Run(false);
                                TemplateManager.AddTemplate(connection);
                                OfflineManager.Merge(dataSource, connection);
                                offlineMergeTimer.Pause();
                                continue;
                            }
                            
                            // The root entry becomes the engine root only when it is unchanged
                            // (Noop). It is kept out of the main list and the ID set.
                            if (connection.ConnectionType == ConnectionType.Root)
                            {
                                if(connection.IntelligentCacheAction == IntelligentCacheAction.Noop)
                                    dataSource.Engine.RootConnection = connection;

                                offlineMergeTimer.Run(false);
                                OfflineManager.Merge(dataSource, connection);
                                offlineMergeTimer.Pause();
                                continue;
                            }

                            // Later copies of an ID (other groups of a multi-group entry) are
                            // added in bulk mode, or merged without offline merging and without
                            // removing other copies, so only the first copy goes to the offline
                            // store.
                            if (ids.Contains(connection.ID))
                            {
                                if (forceAddToList)
                                {
                                    test.Add(connection);
                                }
                                else
                                {
                                    mergeContainsTimer.Run(false);
                                    MergeWithList(engine, connection);
                                    mergeContainsTimer.Pause();
                                }

                                continue;
                            }

                            ids.Add(connection.ID);
                            if (forceAddToList)
                            {
                                test.Add(connection);
                                if (mergeToOffline)
                                    offline.Add(connection);
                            }
                            else
                            {
                                mergeTimer.Run(false);
                                if (connectionListTarget == null)
                                {
                                    // The ID dictionary is built once, from the list as it is
                                    // before the first merge; each merge removes and disposes the
                                    // existing entries with the same ID.
                                    connectionListTarget = engine.InternalConnectionList.List.GroupBy(t => t.ID, r => r).ToDictionary(f => f.Key, f => f.ToList());
                                }
                                MergeWithList(engine, connection, mergeToOffline, true, connectionListTarget);
                                mergeTimer.Pause();
                            }
                        }
                    }
                }

                // In bulk mode the list and the offline store are filled once at the end.
                if (forceAddToList)
                {
                    using (DebugStopwatch timerMergeFinalList = DebugStopwatchManager.Create("Merge Full List"))
                    {
                        using (DebugStopwatch timer = DebugStopwatchManager.Create("Connections", timerMergeFinalList, false, false))
                        using (DebugStopwatch timerOffline = DebugStopwatchManager.Create("Offline", timerMergeFinalList, false, false))
                        {
                            timer.Run(false);
                            engine.InternalConnectionList.AddRange(test.ToArray());
                            timer.Pause();

                            if (mergeToOffline)
                            {
                                timerOffline.Run(false);
                                OfflineManager.Merge(dataSource, offline.ToArray());
                                timerOffline.Pause();
                            }
                        }
                    }
                }
                
                Connection[] filtered;
                using (DebugStopwatch timerFilterTimer = DebugStopwatchManager.Create("Filter"))
                {
                    engine.SetConnectionsPrivateVaultModeIfRequired();
                    // Must inject protected group first or requirement will not be aggregated
                    Connection[] connections = InjectProtectedGroups(dataSource, engine);
                    filtered = FilterSecurity(dataSource, connections, OfflineManager.IsOffline);
                    // Filter by user security
                    filtered = SecurityRoleManager.FilterSecurity(filtered);
                    filtered = ApplyDataSourceFilters(dataSource, filtered);
                    ExtractProtectedGroups(dataSource, connections, filtered);
                }

                // The filtered array is added after a Reset with all flags false; the array was
                // copied out of the list before the Reset.
                engine.Reset(false, false, false);
                engine.InternalConnectionList.AddRange(filtered);
                dataSource.Engine.EnsureRootConnectionExists();
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        /// <summary>
        /// Removes every entry with the ID, including all multi-group copies. An empty ID removes
        /// nothing. A null engine means the UI engine.
        /// </summary>
        internal static void RemoveConnectionByID(Guid id, ConnectionEngine engine = null)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            if (id == Guid.Empty)
            {
                return;
            }

            engine.InternalConnectionList.RemoveAll(c => c.ID == id);
        }

        /// <summary>
        /// Removes the entries under a folder from result and returns whether any were removed. The
        /// loop runs backwards so RemoveAt does not shift entries not yet visited. Remove-marked
        /// entries and the root are kept. Example with folder GroupMain "A\B": "A\B\C" and the
        /// folder's own "A\B" match "A\B\", while "A\BC" does not.
        /// </summary>
        internal static bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            if (connectionGroup == null || result == null || result.Count == 0)
            {
                return false;
            }

            string groupFilter = StringUtils.EnsureTraillingSlash(connectionGroup.GroupMain);

            bool b = false;
            for (int i = result.Count - 1; i > -1; i--)
            {
                Connection item = result[i];
                if (item.IntelligentCacheAction == IntelligentCacheAction.Remove)
                    continue;

                if (item.ConnectionType == ConnectionType.Root)
                    continue;

                // make sure item is part of group
                if (!item.GroupMain.IsNullOrEmpty() && !connectionGroup.Group.IsNullOrEmpty() &&
                    item.GroupMain[0] == connectionGroup.Group[0] && item.GroupMain.StartsWith(connectionGroup.Group) &&
                    StringUtils.EnsureTraillingSlash(item.GroupMain).StartsWith(groupFilter))
                {
                    result.RemoveAt(i);
                    b = true;

                    if (dispose)
                    {
                        item.Dispose();
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Adds the entry to the data source's engine list when that engine exists and, on request,
        /// to the offline store.
        /// </summary>
        private static void AddToList(BaseConnectionDataSource dataSource, Connection connection, bool addToOffline)
        {
            dataSource?.Engine?.InternalConnectionList.Add(connection);

            if (addToOffline)
            {
                OfflineManager.Merge(dataSource, connection);
            }
        }

        /// <summary>
        /// The input array is returned unchanged for a null data source, an empty list or a data
        /// source without filters.
        /// </summary>
        private static Connection[] ApplyDataSourceFilters(BaseConnectionDataSource dataSource, Connection[] connectionList)
        {
            if (dataSource == null)
            {
                return connectionList;
            }

            if (connectionList.IsNullOrEmpty())
            {
                return connectionList;
            }

            if (!dataSource.Filters.HasFilters)
            {
                return connectionList;
            }

            return connectionList.Where(c => dataSource.Filters.Include(c)).ToArray();
        }

        /// <summary>
        /// Applies the open mode to the clone and may change the mode. PreferInternalIp makes the
        /// alternate host persistent. Credential prompt modes clear all stored credentials; unless
        /// an RDPConfigured entry lets the host prompt, this client asks for them, switches to
        /// Normal, and a cancel returns false. CustomOpen returns false when its preparation
        /// refuses. Other modes change nothing.
        /// </summary>
        private static bool ApplyOpenConnectionMode(Connection connection, ref OpenConnectionMode openConnectionMode)
        {
            switch (openConnectionMode)
            {
                case OpenConnectionMode.PreferInternalIp:
                    {
                        connection.AlternateHostMode = AlternateHostMode.Persistent;
                        break;
                    }
                case OpenConnectionMode.PromptCredential:
                case OpenConnectionMode.PromptCredentialDomain:
                case OpenConnectionMode.PromptCredentialInline:
                    {
                        connection.HostDomain = string.Empty;
                        connection.HostUserName = string.Empty;
                        connection.HostPassword = string.Empty;
                        connection.CredentialConnectionID = string.Empty;
                        connection.PersonalConnectionID = string.Empty;
                        connection.PromptCredentials = true;
                        if (connection.ConnectionType != ConnectionType.RDPConfigured || !OptionManager.Options.RDPOpenPromptCredentialHandleByHost)
                        {
                            connection.PromptCredentials = false;
                            openConnectionMode = OpenConnectionMode.Normal;
                            var result = UIService.ShowUserLogin(connection.RDP.UserName, connection.RDP.Domain, string.Empty);
                            if (result.Cancel)
                            {
                                return false;
                            }

                            connection.HostUserName = result.UserName;
                            connection.HostDomain = result.Domain;
                            connection.HostPassword = result.Password;
                        }
                        break;
                    }
                case OpenConnectionMode.Connect:
                case OpenConnectionMode.ConnectAdminMode:
                    {
                        break;
                    }
                case OpenConnectionMode.CustomOpen:
                    if (!ConnectionTypeManager.PrepareCustomOpen(connection))
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Prepares an entry for saving: sets the clear-text password per the current DataSource's
        /// mode, records password history for the entry and its children, and normalises its group.
        /// SaveAllPasswords asks connectionDataSource for the password.
        /// </summary>
        private static void BeforeSaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            switch (DataSource.ClearTextPasswordMode)
            {
                case ClearTextPasswordMode.DoNotSave:
                    connection.ClearTextPassword = string.Empty;
                    break;
                case ClearTextPasswordMode.SaveCurrentConnectionPassword:
                    connection.ClearTextPassword = ConnectionTypeManager.GetHostPassword(connection, true).NullToEmpty();
                    break;
                case ClearTextPasswordMode.SaveAllPasswords:
                    connection.ClearTextPassword = connectionDataSource.GetClearTextPassword(connection).NullToEmpty();
                    break;
            }

            // Custom dynamic credentials keep their whole password list in the history. Other
            // entries record their current host password, after seeding an empty history with the
            // old password.
            if (connection.ConnectionType != ConnectionType.DynamicCredentials || connection.Credentials.CredentialType != CredentialResolverConnectionType.Custom)
            {
                if (connection.MetaInformation.PasswordHistory.Length == 0)
                {
                    connection.MetaInformation.SavePasswordHistory(connection.OldPassword, true);
                }

                connection.MetaInformation.SavePasswordHistory(ConnectionTypeManager.GetHostPassword(connection));
            }
            else
            {
                connection.MetaInformation.SavePasswordHistory(connection.Credentials.PasswordList);
            }

            foreach (Connection child in connection.Children)
            {
                if (child.MetaInformation.PasswordHistory.Length == 0)
                {
                    child.MetaInformation.SavePasswordHistory(child.OldPassword, true);
                }

                child.MetaInformation.SavePasswordHistory(ConnectionTypeManager.GetHostPassword(child));
            }

            GroupConnectionTypeManager.NormalizeGroup(connection);
        }

        /// <summary>
        /// Returns false only when the user declines to open an entry that the log reports as
        /// already opened. No warning, no log support or offline mode all allow the open. Only the
        /// first log record is shown.
        /// </summary>
        private static bool CheckAlreadyOpened(Connection connection)
        {
            if (connection == null || !connection.Events.WarnIfAlreadyOpened || !DataSource.Log.IsSupported || OfflineManager.IsOffline)
            {
                return true;
            }

            ConnectionLogEntity[] info = DataSource.Log.GetOpenedConnectionInfo(connection.ID);

            if (info == null || info.Length == 0)
            {
                return true;
            }

            string username = info[0].Username;
            string loggedUserName = info[0].LoggedUserName;
            string connectionUsername = info[0].ConnectionUsername;
            string machineName = info[0].MachineName;
            string startDateTime = info[0].StartDateTime.GetValueOrDefault().ToString(FormatManager.GetDateTimeFormat(false, false));
            string prompt = info[0].Prompt;

            // The dialog title is "?" without a name, or "Name (Group)", for example "Web
            // (Servers\Prod)".
            string cname = "?";
            if (!connection.Name.IsNullOrEmpty())
            {
                cname = connection.Name;
                if (!connection.GroupMain.IsNullOrEmpty())
                {
                    cname += " (" + connection.GroupMain + ")";
                }
            }

            bool result = UIService.ShowConnectionAlreadyOpenedConfirmation(connection, username, loggedUserName, connectionUsername, machineName, startDateTime, prompt, cname);

            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether the VPN must be opened now. No VPN application means no. An enabled VPN
        /// that is not opened means yes. Otherwise the VPN mode decides, and some modes ping,
        /// inspect network adapters or ask the user. vpnResult receives group information when a
        /// ping succeeds.
        /// </summary>
        private static bool CheckOpenVPN(Connection connection, ref VpnResult vpnResult)
        {
            if (connection == null || connection.VPN.Application == VPNApplication.None)
            {
                return false;
            }

            if (connection.VPN.Enabled && !VPNManager.IsOpened(connection))
            {
                return true;
            }

            switch (connection.VPN.Mode)
            {
                case VPNMode.NotSet:
                    return false;
                case VPNMode.NotIfLocal:
                    // Open only when the host does not answer the ping.
                    return !PingForVPN(connection, ref vpnResult);
                case VPNMode.ProgramNotEnabledAndNotOpenedIfNoOpenedConnectionOfTheVPNGroup:
                    {
                        // Counts opened entries that share this entry's non-empty VPN group name;
                        // with none, the user is asked.
                        int count = 0;
                        foreach (OpenedConnection openedConnection in OpenedConnectionManager.OpenedConnections)
                        {
                            Connection openedConnectionFinal = EngineCurrencyManager.DataSourceEngine.FindConnection(openedConnection.ConnectionID.ToString());
                            if (openedConnectionFinal != null && !string.IsNullOrEmpty(openedConnectionFinal.VPN.VPNGroupName) && !string.IsNullOrEmpty(connection.VPN.VPNGroupName) && openedConnectionFinal.VPN.VPNGroupName == connection.VPN.VPNGroupName)
                            {
                                count++;
                            }
                        }

                        if (count == 0)
                        {
                            DialogResult result = UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                            if (result == DialogResult.Yes)
                            {
                                return true;
                            }
                        }
                        return false;
                    }

                case VPNMode.FirstConnectionIsOpening:
                    return false;

                case VPNMode.VPNNotDetected:
                    {
                        if (string.IsNullOrEmpty(connection.VPN.DetectNetworkAdapterName))
                        {
                            return false;
                        }

                        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                        // The VPN is opened when no network adapter has exactly the configured
                        // name; an empty name never opens it.
                        return interfaces.All(networkInterface => networkInterface.Name != connection.VPN.DetectNetworkAdapterName);
                    }

                case VPNMode.ProgramNotEnabledAndNotOpenedIfPingSuccess:
                    {
                        if (PingForVPN(connection, ref vpnResult))
                        {
                            return false;
                        }

                        DialogResult result = UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                        return result == DialogResult.Yes;
                    }

            }
            return false;
        }

        /// <summary>
        /// The VPN mode of the passed entry is reset in every case, even if the check throws. A
        /// later check on the entry can then only succeed through an enabled VPN that is not
        /// opened.
        /// </summary>
        private static bool CheckOpenVPNJumpHost(Connection connection)
        {
            try
            {
                VpnResult vpnResult = null;
                return CheckOpenVPN(connection, ref vpnResult);
            }
            finally
            {
                connection.VPN.Mode = VPNMode.NotSet;
            }
        }

        /// <summary>
        /// Offers offline mode once per data source and returns true only when the user accepted
        /// and going offline succeeded, which also marks the manager ready. The prompt needs the
        /// option enabled, a data source neither going online nor offline, an available offline
        /// mode and cached sessions.
        /// </summary>
        private static bool CheckPromptForOfflineMode(ConnectionEngine engine)
        {
            BaseConnectionDataSource datasource = engine?.DataSource;
            if (datasource == null)
            {
                return false;
            }

            // The offline settings are loaded first so the checks below work on this data source's
            // settings.
            if (engine.DataSourceSettings == null)
            {
                LoadDataSourceSettingsFromOffline(engine);
            }

            if (!datasource.PromptForOfflineMode)
            {
                return false;
            }

            if (datasource.HasVerifiedPromptForOfflineMode)
            {
                return false;
            }

            // Set before the remaining checks, so even a skipped prompt counts as verified.
            datasource.HasVerifiedPromptForOfflineMode = true;

            if (datasource.IsGoingOnline)
            {
                return false;
            }

            if (datasource.IsOffline)
            {
                return false;
            }


            if (!OfflineManager.OfflineModeAvailable(datasource) || !datasource.OfflineEngine.HasSessions)
            {
                return false;
            }

            // The stopwatch is paused while the dialog waits for the user and resumed in the
            // finally.
            DebugStopwatchManager.Suspend();

            try
            {
                if (UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToConnectInOfflineMode) == DialogResult.Yes)
                {
                    OfflineManager.GoOffline(datasource);
                    if (OfflineManager.IsOffline)
                    {
                        IsReady = true;
                        return true;
                    }
                }
            }
            finally
            {
                DebugStopwatchManager.Resume();
            }

            return false;
        }

        /// <summary>
        /// Backs up the root entry followed by all other entries; inside a batch the backup waits
        /// for its end. Nothing happens when backup is not configured or when the engine is null.
        /// </summary>
        internal static void DoBackup(ConnectionEngine engine, Connection saved = null)
        {
            if (!BackupManager.IsConfigured || engine == null)
            {
                return;
            }

            // The list starts with the engine's root, even when it is null.
            List<Connection> connections = new List<Connection> { engine.RootConnection };
            // A saved entry stands in for the engine's object of its ID, which holds the entry
            // before the edit until the refresh after the save.
            connections.AddRange(engine.Connections.Select(c => c?.ID == saved?.ID ? saved : c));

            // The engine's entry count is passed with the list.
            BackupManager.Backup(engine.DataSource, connections.ToArray(), engine.Stats.EntryCount);
        }
        #endregion

        /// <summary>
        /// Saves one entry through its data source and logs the outcome. A null data source is
        /// logged and then looked up by the entry's DataSourceID. A child entry saves its parent.
        /// The permission-change flag exists only for the duration of the save and its logging.
        /// </summary>
        private static void DoSaveConnection(Connection connection, Connection originalConnection,
            BaseConnectionDataSource connectionDataSource)
        {
            if (connection == null)
            {
                return;
            }

            if (connectionDataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnection:dataSource is null", true);
                connectionDataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            BeforeSaveConnection(connectionDataSource, connection);

            if (connectionDataSource == null)
            {
                return;
            }

            connection.PermissionChanged = PermissionHasChanged(connection, originalConnection);

            SaveConnectionLogResult saveConnectionLogResult = SaveConnectionLogResult.None;

            // Null means the data source reported no result, so ProcessSaveResult returns at once
            // without recent-list update or backup.
            var changed = connectionDataSource.SaveConnection(connection.IsChild ? connection.Parent : connection);
            // A saved root becomes the engine's root, as a load does, before the backup below
            // (the setter takes root entries only).
            connectionDataSource.Engine.RootConnection = connection;

            if (changed != null)
            {
                // A real change is logged as a password change when the resolved password differs
                // from the original's; without an original it counts as a plain save.
                if (changed.Value)
                {
                    if (PasswordHasChanged(connection, originalConnection))
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.PasswordChanged;
                    }
                    else
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.Saved;
                    }
                }
                else
                {
                    saveConnectionLogResult = SaveConnectionLogResult.NoChanges;
                }
            }

            ProcessSaveResult(saveConnectionLogResult, connection);
            connection.PermissionChanged = false;
        }

        /// <summary>
        /// Replaces the private attachment of an entry with the embedded data. It returns false for
        /// a null entry or null data info and true otherwise, whatever the data source did with the
        /// save. Without isNew, the existing attachment with the same subtype is deleted first.
        /// </summary>
        private static bool DoSaveConnectionPrivateAttachment(Connection connection, EmbeddedDataInfo embeddedDataInfo, BaseConnectionDataSource dataSource, bool isNew = false)
        {
            if (connection == null)
                return false;

            if (embeddedDataInfo == null)
                return false;

            if (dataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnectionPrivateAttachment:dataSource is null", true);
                dataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            if (!isNew)
            {
                var attachmentToRemove = AttachmentManager.GetEmbeddedAttachment(connection.ID.ToString(), embeddedDataInfo.SubType);
                if (attachmentToRemove != null)
                {
                    // We don't need the result here.
                    dataSource?.Attachment.DeleteAttachment(attachmentToRemove);
                }
            }

            var newItem = new AttachmentItem { IsPrivate = true };
            string path;
            // Don't forget to delete temporary file required within this method after the SaveAttachment.
            var savedTemporaryPath = string.Empty;

            // Inline data without a path is written to a temporary file, saved without a file
            // name, and the file is deleted after the save.
            if (string.IsNullOrEmpty(embeddedDataInfo.Path) && embeddedDataInfo.Data != null)
            {
                savedTemporaryPath = FileUtils.Combine(FileManager.TempDirectory, "Embedded.dat");
                File.WriteAllBytes(savedTemporaryPath, embeddedDataInfo.Data);

                path = savedTemporaryPath;
                newItem.Filename = string.Empty;
            }
            else
            {
                path = embeddedDataInfo.Path;
                newItem.Filename = Path.GetFileName(path);
            }

            newItem.PrivateSubType = StringUtils.NullToEmpty(embeddedDataInfo.SubType);
            newItem.ConnectionID = connection.ID;

            // Ensure Non Virtual Folder
            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);

            dataSource?.Attachment.SaveAttachment(newItem, path);

            if (File.Exists(savedTemporaryPath))
                File.Delete(savedTemporaryPath);

            return true;
        }

        /// <summary>
        /// Saves several entries in one call and logs each result. If no data source can be found,
        /// nothing is saved. Without an original, no password change can be detected, so each
        /// result is either a plain save or no change. Attachments are saved last, replacing
        /// existing ones.
        /// </summary>
        private static void DoSaveConnections(List<Connection> connections, BaseConnectionDataSource dataSource)
        {
            var list = new List<Connection>();

            foreach (Connection connection in connections)
            {
                if (connection != null)
                {
                    if (dataSource == null)
                    {
                        LogManager.LogSilentError("DoSaveConnection:dataSource is null", true);
                        dataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
                    }
                    BeforeSaveConnection(dataSource, connection);

                    if (dataSource == null)
                    {
                        return;
                    }

                    connection.PermissionChanged = PermissionHasChanged(connection, null);
                    list.Add(connection);
                }
            }
            
            dataSource.SaveConnections(list.ToArray());

            foreach (var item in dataSource.ConnectionsResult)
            {
                SaveConnectionLogResult saveConnectionLogResult;
                if (item.Item2)
                {
                    if (PasswordHasChanged(item.Item1, null))
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.PasswordChanged;
                    }
                    else
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.Saved;
                    }
                }
                else
                {
                    saveConnectionLogResult = SaveConnectionLogResult.NoChanges;
                }

                ProcessSaveResult(saveConnectionLogResult, item.Item1);
                item.Item1.PermissionChanged = false;

                DoSaveConnectionPrivateAttachment(item.Item1, item.Item1.EmbeddedDataInfo, dataSource);
            }
        }

        /// <summary>
        /// Replaces the engine list with a full result. The list is filtered by security, the
        /// offline store and synchronisers are cleared and rebuilt from it, and Remove-marked
        /// entries are dropped. On the none repository, the engine is reset and nothing else
        /// happens.
        /// </summary>
        private static void DoSetConnections(BaseConnectionDataSource dataSource, Connection[] connectionList)
        {
            dataSource?.Engine?.Reset(true, true, false);

            if (RepositoryManager.IsNoneRepositoryCurrent)
            {
                // No need to process connection if we are using none repository.
                return;
            }

            try
            {
                Connection.IsLoading = true;
                // mergeMode false always applies the security and data source filters.
                connectionList = PrepareConnectionList(dataSource, connectionList, false);

                if (connectionList == null)
                {
                    connectionList = new Connection[0];
                }

                OfflineManager.Clear(dataSource);

                SyncTypeManager.Clear();

                foreach (var connection in connectionList)
                {
                    if (connection != null && connection.IntelligentCacheAction != IntelligentCacheAction.Remove)
                    {
                        MigrationConnectionManager.MigrateConnection(dataSource, connection);
                        connection.Initialize();

                        // The root entry becomes the engine root and is never added to the normal
                        // list.
                        if (connection.ConnectionType == ConnectionType.Root)
                        {

                            if (dataSource != null && dataSource.Engine != null)
                            {
                                dataSource.Engine.RootConnection = connection;
                            }

                            // The offline cache keeps the root too, as the merge does: a cache
                            // without one is not loaded offline.
                            OfflineManager.Merge(dataSource, connection);
                        }
                        else
                        {
                            // An expired entry with the default status gets a fixed status value.
                            if (connection.IsExpired && ConnectionStatusManager.IsDefault(connection))
                            {
                                connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                            }

                            if (string.IsNullOrEmpty(connection.CreatedBy))
                                connection.CreatedBy = UIResources.lblUnknown;


                            if (connection.SharedTemplate)
                            {
                                TemplateManager.AddTemplate(connection);
                            }
                            else if (connection.Groups.Length > 1)
                            {
                                // Every multi-group copy joins the list, but only the copy whose
                                // GroupMain is the first group goes to the offline store. Example:
                                // Groups "A" and "B" give a copy in "A" (list and offline) and a
                                // copy in "B" (list only).
                                var mainGroup = connection.Groups[0];
                                AddToList(dataSource, connection, connection.GroupMain == mainGroup);
                            }
                            else
                            {
                                AddToList(dataSource, connection, true);
                            }
                        }
                    }
                }

                // A root entry is ensured even when the result had none.
                dataSource?.Engine?.EnsureRootConnectionExists();
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        /// <summary>
        /// Delays only the first load, and only outside console mode with a positive StartupDelay;
        /// the delay is StartupDelay times 1000 passed to UIService.Sleep.
        /// </summary>
        private static void DoStartupDelay()
        {
            if (firstLoad && OptionManager.Options.StartupDelay > 0 && !ConsoleManager.ConsoleMode)
            {
                UIService.ShowWaitProgress(MsgResources.InitialStartupDelay, () =>
                {
                    ApplicationManager.DoEvents();
                    UIService.Sleep(OptionManager.Options.StartupDelay * 1000);
                });
            }
        }

        /// <summary>
        /// The extractors' form: resolves the credentials, without the already-opened check.
        /// </summary>
        private static Connection ExtractData(Connection connection)
        {
            return ExtractData(connection, false, true);
        }

        /// <summary>
        /// Returns a prepared copy (overrides applied, credentials resolved with
        /// CredentialResolveMode.All when applyCredentials, no alternate host, no VPN), or null for
        /// an unknown type or a declined already-opened warning.
        /// </summary>
        private static Connection ExtractData(Connection connection, bool checkAlreadyOpened, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            ConnectionType type = connection.ConnectionType;
            string subType = connection.ConnectionSubType;

            if (ConnectionTypeManager.Find(type, subType) == null)
            {
                return null;
            }

            if (checkAlreadyOpened)
            {
                if (!CheckAlreadyOpened(connection))
                    return null;
            }

            return Prepare(connection, applyCredentials, false, false, true, true, false, CredentialResolveMode.All);
        }

        /// <summary>
        /// Administrators keep the protected groups in place, so nothing is extracted for them.
        /// </summary>
        private static void ExtractProtectedGroups(BaseConnectionDataSource dataSource, Connection[] connectionsWithProtectedGroups, Connection[] results)
        {
            if (SecurityManager.IsAdministrator)
                return;

            if (dataSource == null)
                return;

            dataSource.ExtractProtectedGroups(connectionsWithProtectedGroups, results);
        }

        /// <summary>
        /// Keeps the root and the entries whose security group the user may access. Administrators
        /// see everything. Without a user ID the user has no groups, so only entries that HasAccess
        /// allows with no groups remain.
        /// </summary>
        private static Connection[] FilterConnectionsBySecurityGroups(Connection[] connectionList, bool useofflineSecurity)
        {
            if (connectionList.IsNullOrEmpty())
                return new Connection[0];

            if (SecurityManager.IsAdministrator)
            {
                return connectionList;
            }

            Guid[] guids = new Guid[0];

            if (SecurityManager.UserInfoID != null)
            {
                if (useofflineSecurity)
                {
                    guids = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                else
                {
                    guids = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
            }

            return connectionList
                .Where(c =>
                    (c.ConnectionType == ConnectionType.Root)
                    || SecurityManager.HasAccess(c.SecurityGroup, guids)
                ).ToArray();
        }

        /// <summary>
        /// Removes the entries under secured folders whose security is inherited and which the user
        /// may not access. The work is done on a copy of the list. Administrators, or a data source
        /// without secured folders, get the input back.
        /// </summary>
        private static Connection[] FilterConnectionsWithInheritedSecurity(BaseConnectionDataSource dataSource, Connection[] connectionList, bool useofflineSecurity)
        {
            if (connectionList.IsNullOrEmpty())
                return new Connection[0];

            if (SecurityManager.IsAdministrator)
                return connectionList;

            var connections = connectionList.ToList();

            var connectionGroupsHavingSecurity = dataSource.Engine.GetSecureConnectionGroups();

            if (connectionGroupsHavingSecurity.IsNullOrEmpty())
                return connectionList;

            Guid[] guids = new Guid[0];

            if (SecurityManager.UserInfoID != null)
            {
                if (useofflineSecurity)
                {
                    guids = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                else
                {
                    guids = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
            }

            foreach (var connectionGroup in connectionGroupsHavingSecurity)
            {
                if (connectionGroup.SecurityGroupInherited && !SecurityManager.HasAccess(connectionGroup.SecurityGroup, guids))
                {
                    RemoveConnectionsInGroup(connectionGroup, connections, false);
                }
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Applies inherited folder security, then direct security groups. An empty list gives an
        /// empty array, and any exception gives an empty array, hiding every entry. A call while
        /// offline without offline security is logged but still runs.
        /// </summary>
        private static Connection[] FilterSecurity(BaseConnectionDataSource dataSource, Connection[] connectionList, bool useofflineSecurity = false)
        {
            if (OfflineManager.IsOffline && !useofflineSecurity)
            {
                LogManager.LogSilentError("ERROR: FilterSecurity called while offline.");
            }

            try
            {
                if (connectionList.Length == 0)
                    return new Connection[0];

                connectionList = FilterConnectionsWithInheritedSecurity(dataSource, connectionList, useofflineSecurity);

                return FilterConnectionsBySecurityGroups(connectionList, useofflineSecurity);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return new Connection[0];
            }
        }

        /// <summary>
        /// Finds the jump host for an entry. An OtherSession VPN uses that session. An inherited
        /// jump walks the inherited folders after reversing their order, with overrides applied to
        /// clones: the first folder flagged as jump host wins, folders with an inherited jump are
        /// skipped, and a folder naming an existing jump returns that entry unless it names the
        /// entry itself. Otherwise null.
        /// </summary>
        private static Connection FindJumpHost(Connection connection) 
        {
            if (connection.VPN.Application == VPNApplication.OtherSession)
            {
                return EngineCurrencyManager.DataSourceEngine.FindConnection(connection.VPN.ExistingSessionID);
            }
            
            switch (connection.Jump.JumpType)
            {
                case JumpType.InheritedJump:
                    var inheritedJumpList = GroupConnectionTypeManager.GetInheritedGroups(connection, true).ToList();
                    inheritedJumpList.Reverse();//Reverse the connection from Parent -> Child
                    foreach (var jumpConnection in inheritedJumpList)
                    {
                        var cloneConnection = jumpConnection.Clone(true);
                        // Apply override before the IsJumpHost to resolve all connection have the expected jump type.
                        ConnectionOverrideManager.ApplyOverride(cloneConnection, OverrideMode.Process);

                        if (cloneConnection.MetaInformation.IsJumpHost)
                            return cloneConnection;

                        switch (cloneConnection.Jump.JumpType)
                        {
                            case JumpType.InheritedJump:
                                //When we are there it because that the group will Set an Inherited jump
                                //InheritedJump inside child's wont have any Jump defined
                                continue; //Keep looking on down in the list
                            case JumpType.ExistingJump:
                                //It mean that in the inheritance the Guid was find. Return null if current connection is the same.
                                if (cloneConnection.Jump.ConnectionID.ToGuid() == connection.ID)
                                    return null;

                                return EngineCurrencyManager.DataSourceEngine.FindConnection(cloneConnection.Jump.ConnectionID);
                            default:
                                return null;
                        }
                    }

                    return null;
                case JumpType.ExistingJump:
                    return EngineCurrencyManager.DataSourceEngine.FindConnection(connection.Jump.ConnectionID);
                default:
                    return null;
            }
        }
        
        private static void FormatAzureADUsername(Connection connection)
        {
            if(connection == null)
                return;

            var userName = StringUtils.NullToEmpty(connection.HostUserName);

            if (!userName.Contains("@"))
            {
                userName = userName + "@" + connection.HostDomain;
            }
            connection.HostDomain = string.Empty;
            // Configure AzureAD Username to work with RDP : https://docs.microsoft.com/en-us/azure/active-directory-domain-services/join-windows-vm#connect-to-the-azure-ad-ds-managed-domain
            if (userName.Contains("AzureAD\\"))
            {
                if (userName.Contains(".\\"))
                {
                    connection.HostUserName = userName;
                }
                else
                {
                    connection.HostUserName = $@".\{userName}";
                }
            }
            else
            {
                connection.HostUserName = $@".\AzureAD\{userName}";
            }
        }

        /// <summary>
        /// Keeps the part before the first dot. Example: "web01.corp.local" gives "web01"; a null,
        /// empty or dotless host is returned unchanged.
        /// </summary>
        private static string FromFQDN(string host)
        {
            if (string.IsNullOrEmpty(host) || !host.Contains("."))
                return host;

            var indexFirstDot = host.IndexOf(".", StringComparison.Ordinal);
            return host.Substring(0, indexFirstDot);
        }
        
        private static string GetArchitectureText()
        {
            if (!string.IsNullOrEmpty(SystemManager.RunningArchitectureBit))
                return " - " + SystemManager.RunningArchitectureBit;

            return string.Empty;
        }

        /// <summary>
        /// Null when the engine has no offline changes, so the caller knows there is nothing to
        /// synchronise.
        /// </summary>
        private static List<OfflineChange> GetOfflineEdits(ConnectionEngine engine)
        {
            if (!OfflineManager.HasOfflineChanges(engine))
                return null;

            // Indicate that offline edit are processing. Note that we should see this log each time the list connection is changed.
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage("*** Has offline changes ***"), ProfilerLevel.Security);

            return OfflineManager.GetOfflineEdits(engine);
        }

        /// <summary>
        /// True when the session list changed or the engine has no entries. An exception also gives
        /// true, forcing a fetch, except a user cancel, which is rethrown.
        /// </summary>
        private static bool HasChanged(BaseConnectionDataSource dataSource)
        {
            try
            {
                LogConnectionCacheInfo(dataSource);
                using (new ResilientDatabaseConnectionHandlingDisabler())
                {
                    var connectionListHasChanged = dataSource.HasSessionChanged();

                    // Second operator condition prevent double refresh during first startup when connection list is empyt. (no repo will be opened also).
                    return connectionListHasChanged || dataSource.Engine.Connections.IsNullOrEmpty();
                }
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    throw;

                return true;
            }
        }

        /// <summary>
        /// Errors are logged and count as unchanged; a user cancel is rethrown.
        /// </summary>
        private static bool HasConnectionOverridesChanged(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            try
            {
                return dataSource.HasConnectionOverridesChanged();
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    throw;

                LogManager.LogDebug(ex);
                return false;
            }
        }

        /// <summary>
        /// A security change, or a data source going online, sets the cache version to MinVersion.
        /// The next LoadConnections then resets the engine because of that version.
        /// </summary>
        private static bool HasSecurityChanged(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            if (dataSource.HasSecurityChanged() || dataSource.IsGoingOnline)
            {
                dataSource.ConnectionCacheVersion = BaseConnectionDataSource.MinVersion;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an array copy of the engine list, with the data source's protected groups
        /// injected for non-administrators. A missing list gives null.
        /// </summary>
        private static Connection[] InjectProtectedGroups(BaseConnectionDataSource dataSource, ConnectionEngine engine)
        {
            if (engine?.InternalConnectionList == null)
                return null;

            var connections = engine.InternalConnectionList.ToArray();

            if (SecurityManager.IsAdministrator)
                return connections;

            if (dataSource == null)
                return connections;

            return dataSource.InjectProtectedGroups(connections);
        }

        /// <summary>
        /// PromptCredential, PromptCredentialAD and PromptCredentialReadonly count as prompt modes;
        /// the other credential prompt modes do not.
        /// </summary>
        private static bool IsPromptMode(OpenConnectionMode mode)
        {
            switch (mode)
            {
                case OpenConnectionMode.PromptCredential:
                case OpenConnectionMode.PromptCredentialAD:
                    return true;
                default:
                    return mode == OpenConnectionMode.PromptCredentialReadonly;
            }
        }

        /// <summary>
        /// Sends a prepared jump through the jump host session. It needs a jump target, a result
        /// and jumps enabled in the settings. Only embedded sessions can jump, and the host session
        /// is focused first unless a new session is forced. A view without jump support shows a
        /// warning instead.
        /// </summary>
        private static void Jump(OpenConnectionParameter parameter, ConnectionResult connectionResult)
        {
            if (parameter == null) return;
            // Early return if no jump action to perform
            if (parameter.Jump == null) return;
            if (connectionResult == null) return;
            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump) return;

            // Valide the current session is an embedded session
            var embeddedConnectionResult = connectionResult as EmbeddedConnectionResult;
            if (embeddedConnectionResult == null) return;
            //Focus on the connection to jump only 
            if (!embeddedConnectionResult.Connection.MetaInformation.JumpForceNewSession && CanFocusConnection(embeddedConnectionResult.Connection))
                FocusConnection(embeddedConnectionResult.Connection);

            //Find what we can jump with it, if it is grayed out we know this wont work
            var jumpView = EmbeddedViewService.GetEmbeddedView(embeddedConnectionResult) as IJumpView;
            if (jumpView != null)
            {
                if (parameter.Jump.ConnectionType != ConnectionType.KerberosCredential)
                {
                    // Add the jumped connection into the watcher manager. That prevent to have two entry in the opened tab.
                    OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(new JumpedConnectionResult(parameter.Jump.JumpCommand.ID.ToGuid(), parameter.Jump.ConnectionType, parameter.Jump, parameter.Mode, connectionResult)));
                }

                jumpView.Jump(parameter.Jump);
            }
            else
            {
                // Currency we only support RDAgent for jump host.
                UIService.ShowWarningMessage(MsgResources.CantJumpThroughRDPLegacyEngineSession);
            }
        }

        /// <summary>
        /// Merges one entry into the engine list. An entry is added only when its action is None;
        /// for any other action, a group-type entry removes the entries under it. Existing entries
        /// with the same ID, taken from the dictionary or, without one, from the list when cleanup
        /// is set, are removed and disposed. A Remove-marked entry is disposed after its offline
        /// merge.
        /// </summary>
        private static void MergeWithList(ConnectionEngine engine, Connection connection, bool mergeToOffline = false, bool cleanup = false, IReadOnlyDictionary<Guid, List<Connection>> connectionDictionary = null)
        {
            if (connection == null)
                return;

            List<Connection> duplicatedConnections;

            if (connectionDictionary != null)
            {
                duplicatedConnections = connectionDictionary.ContainsKey(connection.ID) ? connectionDictionary[connection.ID] : new List<Connection>();
            }
            else
            {
                duplicatedConnections = engine.InternalConnectionList.List.Where(c => c != null && c.ID == connection.ID && cleanup).ToList();
            }

            if (connection.IntelligentCacheAction == IntelligentCacheAction.None)
            {
                engine.InternalConnectionList.Add(connection);
            }
            else if (ConnectionDefinitionManager.IsGroupType(connection))
            {
                RemoveConnectionsInGroup(connection, engine.InternalConnectionList, true);
            }

            duplicatedConnections.ForEach(c =>
            {
                if (c == null) return;

                engine.InternalConnectionList.Remove(c);

                c.Dispose();
            });

            if (mergeToOffline)
            {
                OfflineManager.Merge(engine.DataSource, connection);
            }

            if (connection.IntelligentCacheAction == IntelligentCacheAction.Remove)
                connection.Dispose();
        }

        /// <summary>
        /// Increments the last run of digits and keeps its width. Example: "Server09" gives
        /// "Server10" and "Web99" gives "Web100". A name without digits, or with a number too large
        /// for int, gets DuplicateEntryStartAtFormat appended.
        /// </summary>
        private static string NextIncrementalName(string name)
        {
            const string digitsPattern = "\\d+";
            var regex = new Regex(digitsPattern, RegexOptions.RightToLeft);
            var val = regex.Match(name).Value;
            int width = val.Length;
            int i;
            if (int.TryParse(val, out i))
            {
                i = i + 1;
                return ReplaceLast(name, val, i.ToString("D" + width));
            }
            return name + OptionManager.Options.DuplicateEntryStartAtFormat;
        }

        /// <summary>
        /// Compares the passwords of both entries without resolving credentials; a null on either
        /// side means no change.
        /// </summary>
        private static bool PasswordHasChanged(Connection connection, Connection original)
        {
            if (connection == null || original == null) return false;

            var originalPassword = StringUtils.NullToEmpty(ExtractPassword(original, false));
            var password = StringUtils.NullToEmpty(ExtractPassword(connection, false));

            return originalPassword != password;
        }

        /// <summary>
        /// Compares the permission stamps ignoring case; a null on either side means no change.
        /// </summary>
        private static bool PermissionHasChanged(Connection connection, Connection originalConnection)
        {
            if (connection == null || originalConnection == null) 
                return false;

            var originalPermission = originalConnection.Security.GetPermissionStamp();
            var permission = connection.Security.GetPermissionStamp();

            return string.Compare(permission, originalPermission, StringComparison.OrdinalIgnoreCase) != 0;
        }

        /// <summary>
        /// Pings the host inside a wait dialog and returns whether it answered. An empty host gives
        /// false with a log message. A local copy is used because a ref parameter cannot be
        /// captured by the lambda. vpnResult is replaced only when the host answered.
        /// </summary>
        private static bool PingForVPN(Connection connection, ref VpnResult vpnResult)
        {
            if (string.IsNullOrEmpty(ConnectionTypeManager.GetHost(connection)))
            {
                LogManager.LogInfo(MsgResources.UnableToDetectTheHostAvailability);
                return false;
            }

            var isOnline = false;
            var result = vpnResult;
            UIService.ShowWaitProgress(MsgResources.PingForVPN, () =>
            {
                ApplicationManager.DoEvents();
                var isOnlineParameter = VPNManager.ToVPNIsOnlineParameter(connection);
                using (DebugStopwatchManager.Create("PingManager.IsOnline: " + isOnlineParameter.Method, true))
                {
                    isOnline = PingManager.IsOnline(isOnlineParameter);

                    if (isOnline)
                    {
                        result = VPNManager.AddVPNGroupInfoAfterPing(connection);
                    }
                }
            });
            vpnResult = result;
            return isOnline;
        }

        /// <summary>
        /// Chooses the host among the main host and the alternate hosts, with variables replaced;
        /// each alternate may hold several lines. Fewer than two candidates change nothing unless
        /// user selection with custom hosts is allowed. First-available modes keep the current host
        /// when none answers. Returns false only when the user cancels the selection.
        /// </summary>
        private static bool PrepareAlternateHost(Connection newConnection)
        {
            var hosts = new List<string>();

            var toReplace = VariableManager.ReplaceVariables(newConnection.HostFull, newConnection);

            if (!string.IsNullOrEmpty(toReplace))
                hosts.Add(toReplace);

            foreach (var alternateHost in newConnection.AlternateHostList)
            {
                hosts.AddRange(VariableManager.ReplaceVariables(alternateHost, newConnection).Split(new[] { "\r\n" }, StringSplitOptions.None));
            }
            if (hosts.Count < 2)
            {
                if (newConnection.AlternateHostMode != AlternateHostMode.UserSelection || !newConnection.AlternateHostAllowCustomHost)
                    return true;
            }

            switch (newConnection.AlternateHostMode)
            {
                case AlternateHostMode.FirstAvailableOfList:
                case AlternateHostMode.FirstAvailableOfListUsingWebMethod:
                    PingConnectionMethod method = PingConnectionMethod.Port;
                    if (newConnection.AlternateHostMode == AlternateHostMode.FirstAvailableOfListUsingWebMethod)
                    {
                        method = PingConnectionMethod.Web;
                    }

                    var replacement = PingManager.IsOnlineAlternateHostList(newConnection, hosts, method);

                    if (!string.IsNullOrEmpty(replacement))
                    {
                        newConnection.HostFull = replacement;
                    }
                    break;
                case AlternateHostMode.UserSelection:
                    var selected = UIService.ShowSelectFromAlternateHostList(hosts.ToArray());

                    if (string.IsNullOrEmpty(selected))
                        return false;

                    newConnection.HostFull = selected;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Expands multi-group entries, then either marks everything private for a private vault
        /// (no filtering) or applies security, role and data source filters. In merge mode online,
        /// filtering is left to the callers.
        /// </summary>
        private static Connection[] PrepareConnectionList(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeMode = true)
        {
            if (connectionList == null || connectionList.Length == 0)
                return connectionList;

            connectionList = ProcessMultiGroups(connectionList);

            if (dataSource.PrivateVaultMode)
            {
                foreach (Connection connection in connectionList)
                {
                    connection.RepositoryID = dataSource.RepositoryID;
                    connection.IsPrivate = true;
                    connection.Children?.Where(c => !c.IsPrivate).ForEach(c => c.IsPrivate = true);
                }

                return connectionList;
            }

            if (mergeMode && !OfflineManager.IsOffline)
                return connectionList;

            connectionList = FilterSecurity(dataSource, connectionList, OfflineManager.IsOffline);
            connectionList = SecurityRoleManager.FilterSecurity(connectionList);
            connectionList = ApplyDataSourceFilters(dataSource, connectionList);

            return connectionList;
        }


        /// <summary>
        /// True until the first LoadConnections completes; it gates the startup delay, the
        /// first-load wait dialog and the offline reload rule.
        /// </summary>
        private static bool firstLoad = true;
        /// <summary>
        /// Starts as a random GUID so the first load is always a reload.
        /// </summary>
        public static Guid LoadedDataSourceID { get; set; } = Guid.NewGuid();
        /// <summary>
        /// One-shot timer: each tick stops it and refreshes the view, and the next ready load
        /// starts it again.
        /// </summary>
        private static readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();
        
        /// <summary>
        /// Only RemoteDesktopConnection entries take the global display mode and monitor, unless
        /// the option is UseProfile.
        /// </summary>
        private static void PrepareDefaultOptions(Connection connection)
		{
			if (connection.ConnectionType != ConnectionType.RemoteDesktopConnection)
			return;
			if (OptionManager.Options.RDPDisplayMode != ConnectionDisplayMode.UseProfile)
			{
				connection.DisplayMode = OptionManager.Options.RDPDisplayMode;
				connection.DisplayMonitor = OptionManager.Options.RDPDisplayMonitor;
			}
		}

		private static void PrepareDomainOverride(Connection connection)
		{
			// && binds tighter than ||: the method returns when no override is configured at all,
			// or when the host is empty.
			if (!connection.DomainHostOverride && connection.DomainOverrideType == DomainOverrideType.None || string.IsNullOrEmpty(connection.Host))
			return;
			if (connection.DomainHostOverride || connection.DomainOverrideType == DomainOverrideType.UseHostName)
			{
				// An IP address cannot give a machine name for the domain, so the error is logged
				// and shown and the domain stays unchanged.
				if (IPAddress.TryParse(connection.Host, out _))
				{
					string message = Daldevel.RemoteDesktopManager.Properties.MsgResources.ConnectionThisEntryWasConfiguredForOverridingTheDomainWithTheMachineNameYetWeAreUnableToResolveTheIPAddressIntoAName;
					LogManager.LogSilentError($"{message} - {connection.NameExpanded}", true);
					UIService.ShowErrorMessage(message, false);
				}
				else
				{
					// The resolved name is shortened to its first label, which becomes the domain.
					var name = FromFQDN(PingManager.GetHostName(connection.Host, false));
					if (!string.IsNullOrEmpty(name))
					{
						connection.HostDomain = name;
					}
				}
			}
			else if (connection.DomainOverrideType == DomainOverrideType.UseTemplatesDomain && !string.IsNullOrEmpty(connection.MetaInformation.Domain))
			{
				connection.HostDomain = connection.MetaInformation.Domain;
			}
			else if (connection.DomainOverrideType == DomainOverrideType.FromUserName)
			{
				string domain = DomainManager.GetDomain(connection.HostUserName);
				if (!string.IsNullOrEmpty(domain))
				{
					connection.HostDomain = domain;
				}
			}
		}

		/// <summary>
		/// For RemoteDesktopConnection entries: injects an existing gateway and resolves its
		/// credentials, and switches to a detected custom gateway when the host answers a ping.
		/// </summary>
		private static void PrepareGateway(Connection connection)
		{
			if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection)
			{
				if (!string.IsNullOrEmpty(connection.VPN.ExistingGatewayID))
				{
					// The VPN credential link is read before the gateway is injected and then used
					// to resolve the gateway credentials.
					string vpnCredentialConnectionId = connection.VPN.VPNCredentialConnectionID;
					RDPManager.InjectGateway(connection, connection.VPN.ExistingGatewayID);
					CredentialTypeManager.PrepareCredentials(connection, vpnCredentialConnectionId, CredentialRepositoryDestination.Vpn, null, CredentialResolveMode.UseGatewayCredentials, null);
				}
				if (connection.RDP.PingForGateway && PingManager.IsOnline(connection.ToIsOnlineParameter()))
				{
					connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseCustomGateway;
					connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Detect;
				}
			}
		}
        
        /// <summary>
        /// Looks the bastion up in the current Connections snapshot by its ID string.
        /// </summary>
        private static Connection FindWaykBastion(string connectionId)
        {
            return Connections.FirstOrDefault(c => c.ID.ToString() == connectionId);
        }

        private static bool PrepareWaykBastionVPN(Connection connection)
        {
	        // Only RDP and PowerShell entries go through the bastion; every other type counts as
	        // prepared.
	        if (!(connection.ConnectionType == ConnectionType.RemoteDesktopConnection || connection.ConnectionType == ConnectionType.PowerShell))
		        return true;
	        // Stays false unless the bastion gives a usable route, so an unknown bastion also
	        // fails and makes Prepare return null.
	        bool validBastion = false;
			var bastionConnection = FindWaykBastion(connection.VPN.WaykBastionID);
			if (bastionConnection != null)
			{
				WaykManager.Init();
				using (var networkDen = Wayk.Net.NowDen.Get(bastionConnection.WaykDen.Host))
				{
					networkDen.EditEnter();
					networkDen.OnDemand = true;
					networkDen.Enabled = true;
					networkDen.EditLeave();
					networkDen.AuthContextId = bastionConnection.ID.ToString();
					networkDen.Start();

					if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection)
					{
						string proxyHost = string.Empty;
						string preconnectionBlob = string.Empty;
						var result = networkDen.CreateAndTestRdpTcpSession(connection.Host, ref proxyHost, ref preconnectionBlob);
						if (result == Wayk.Native.NowDenError.NOW_DEN_SUCCESS)
						{
							// The proxy must have the form "host:port"; the route is used only
							// with a non-empty host, a non-zero port and a pre-connection blob.
							// Example: "proxy.local:3389" gives host "proxy.local" and port 3389.
							var rtlo = proxyHost.Split(':');
							if (rtlo.Length == 2)
							{
								var host = rtlo[0];
								var port = int.Parse(rtlo[1]);
								if (!(string.IsNullOrEmpty(host) || port == 0 || string.IsNullOrEmpty(preconnectionBlob)))
								{
									connection.SetHost(host);
									connection.HostPort = port;
									connection.RDP.PreconnectionBlob = preconnectionBlob;
									validBastion = true;
								}
							}
						}
						else
						{
							Wayk.Net.NowDen.GetErrorMessage(result);
						}
					}
					else if(connection.ConnectionType == ConnectionType.PowerShell)
					{
						string jetUrl = string.Empty;
						string host = connection.Host;
						string user = connection.PowerShell.UserName;
						string password = connection.PowerShell.Password;
						var result = networkDen.CreateAndTestPwshSession(host,user, password, ref jetUrl);
						if (result == Wayk.Native.NowDenError.NOW_DEN_SUCCESS)
						{
							connection.PowerShell.JetUrl = jetUrl;
							validBastion = true;
						}
						else
						{
							Wayk.Net.NowDen.GetErrorMessage(result);
						}
					}
				}
			}
	        if (!validBastion)
	        {
		        var message = string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToConnectToHostXViaWaykBastion, connection.Host);
		        UIService.ShowErrorMessage(message, false);
	        }

	        return validBastion;
        }

        /// <summary>
        /// Returns true when a jump host takes over the open; result then holds that host's
        /// session. Only RemoteDesktopConnection jump hosts are used. Jump types are cleared on the
        /// target and on a clone of the host so the nested OpenConnection does not jump again. The
        /// shared parameter is switched to Jump mode with the target attached before the host
        /// opens. An already opened host session is reused unless a new session is forced.
        /// </summary>
        private static bool PrepareJumpConnection(Connection connection, OpenConnectionParameter parameter, out ConnectionResult result)
        {
            result = null;

            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump)
                return false;

            if (!RegistrationManager.IsRegisteredJump)
                return false;

            if (!connection.IsJump)
                return false;

            var jumpConnection = FindJumpHost(connection);

            if (jumpConnection != null && jumpConnection.ConnectionType == ConnectionType.RemoteDesktopConnection)
            {
                connection.Jump.JumpType = JumpType.None;
                jumpConnection = jumpConnection.Clone(true);
                jumpConnection.Jump.JumpType = JumpType.None;

                parameter.Mode = OpenConnectionMode.Jump;
                parameter.Jump = connection;
                //start loop detection with self
                connection.JumpCommand.ParentConnection = jumpConnection;

                connection.JumpCommand.DataSourceID = DataSourceID;

                //force root vpn
                if (connection.VPN.Application == VPNApplication.FromParent)
                {
                    //we should try to fetch the vpn on the parent connection
                    var parentId = connection.VPN.ExistingSessionID;
                    if (!string.IsNullOrEmpty(parentId))
                    {
                        var parentConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(parentId);
                        if (parentConnection != null)
                        {
                            parentConnection = Prepare(parentConnection);
                            parentConnection.VPN.Enabled = true;
                            //keep the auto close options, it allow user to decide
                            parentConnection.VPN.AutoClose = connection.VPN.AutoClose;
                            parentConnection.VPN.CloseMode = connection.VPN.CloseMode;
                            parentConnection.VPN.Mode = connection.VPN.Mode;
                            //keep vpn group name
                            parentConnection.VPN.VPNGroupName = connection.VPN.VPNGroupName;
                            connection.VPN = parentConnection.VPN;
                        }
                    }
                }


                //force new instance if the configuration does not allow multiple connections
                if (jumpConnection.MetaInformation.JumpForceNewSession)
                {
                    jumpConnection.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
                    //special case for OpenVPN jump host, because we NEED to click connect
                    if (connection.VPN.Application == VPNApplication.OpenVPN)
                    {
                        if (CheckOpenVPNJumpHost(connection))
                        {
                            result = OpenConnection(jumpConnection, parameter);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        result = OpenConnection(jumpConnection, parameter);
                        return true;
                    }
                    
                }
                else
                {
                    var conn = OpenedConnectionManager.FindByConnectionType(jumpConnection.ID, ConnectionType.RemoteDesktopConnection);
                    if (conn != null)
                    {
                        result = conn.ConnectionResult;

                        return true;
                    }
                }
                
                //special case for OpenVPN jump host, because we NEED to click connect
                if (connection.VPN.Application == VPNApplication.OpenVPN)
                {
                    if (CheckOpenVPNJumpHost(connection))
                    {
                        result = OpenConnection(jumpConnection, parameter);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    result = OpenConnection(jumpConnection, parameter);

                    return true;
                }

            }

            return false;
        }

        private static Connection[] PrepareOpenViaJump(Connection[] connectionList)
        {
            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump)
            {
                return null;
            }

            if (ArrayUtils.IsNullOrEmpty(connectionList))
                return null;

            var connection = connectionList.FirstOrDefault(c => c.Jump.JumpType != JumpType.None);

            if (connection == null)
                connection = connectionList.FirstOrDefault();

            if (connection == null)
                return null;

            connection = connection.Clone(false);
            
            return null;
        }

        /// <summary>
        /// Only types that support private keys prepare one.
        /// </summary>
        private static void PreparePrivateKey(Connection connection)
        {
            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection);
            if (descriptor != null && descriptor.SupportPrivateKey)
                descriptor.PreparePrivateKey(connection);
        }

        /// <summary>
        /// Azure AD RDP hosts get their own format. FieldValue leaves the user as entered.
        /// Password-list credential entries reformat each named user with its own domain. Any other
        /// entry reformats the host user with its domain, e-mail and UPN.
        /// </summary>
        private static void PrepareUserNameFormat(Connection connection)
        {
            if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection && connection.RDP.IsAzureADHost)
            {
                FormatAzureADUsername(connection);
            }
            else
            {
                if (connection.UserNameFormat == ConnectionUserNameFormat.FieldValue)
                    return;

                if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)
                {
                    if (connection.Credentials.PasswordList == null)
                        return;

                    foreach (var item in connection.Credentials.PasswordList)
                    {
                        if (!string.IsNullOrEmpty(item.User))
                            item.User = DomainManager.ReplaceDomain(item.User, item.Domain, string.Empty, string.Empty, connection.UserNameFormat);
                    }

                    return;
                }

                var hostUsername = connection.HostUserName;
                if (string.IsNullOrEmpty(hostUsername))
                    return;

                connection.HostUserName = DomainManager.ReplaceDomain(hostUsername, connection.HostDomain, connection.MetaInformation.AssociatedEmail, connection.MetaInformation.UPN, connection.UserNameFormat);
            }
        }

		/// <summary>
		/// Expands each non-template multi-group entry into one copy per allowed group, with
		/// GroupMain set. Groups inside a shared credentials template's group are skipped. Then,
		/// per Group, only the most recently updated managed credentials entry is kept. A null or
		/// empty input gives null.
		/// </summary>
		private static Connection[] ProcessMultiGroups(IEnumerable<Connection> connectionList)
		{
			if (connectionList == null)
				return null;
			var list = connectionList.ToArray();
			if (!list.Any())
				return null;
			var alist = new List<Connection>();
			var marked = list.Where(c => Connections != null && c.ConnectionType == ConnectionType.ManagedCredentials && c.IntelligentCacheAction == IntelligentCacheAction.SharedCredentialsTemplate).ToList();

			foreach (var c in list)
			{
				if (c == null)
					continue;

				//type 2 Groupname as an array
				if (c.Groups.Length > 1 && !c.SharedTemplate)
				{
					var cc = new ConnectionCopyParameters {ResetGroupName = true};
					//add additional
					foreach (string s in c.Groups)
					{
						//validate that a connection cred is not defined in other group
						if (IsGroupAllowed(s, marked))
						{
							var copy = c.Copy(cc);
							copy.GroupMain = s;
							alist.Add(copy);
						}
					}
				}
				else
				{
					alist.Add(c);
				}
			}

			// Example: two managed credentials in one group, updated at T1 and T2 with T2 later,
			// keep only T2. An entry with no update time sorts last and is dropped first.
			var dup = alist.Where(c => c.ConnectionType == ConnectionType.ManagedCredentials && !c.SharedTemplate)
				.GroupBy(c => c.Group)
				.Select(g => g.OrderByDescending(c => c.UpdateDateTime).Skip(1))
				.SelectMany(x => x.ToArray()).ToList();


			if (dup.Count > 0)
			{
				if (OptionManager.Options.IsDebugLevel(DebugLevel.Network))
				{
					dup.ForEach(h => LogManager.LogDebug($"Duplicate group {h.Name}({h.GroupDetails.GroupType}) [{h.ID}]", DebugLevel.Network, false));
				}

				//remove duplicates
				dup.ForEach(h => alist.Remove(h));
			}

			return alist.ToArray();
		}

		/// <summary>
		/// Logs the outcome of a save, adds the entry to the recent list (except new entries with a
		/// creation source) and backs up the engine with the saved entry. Saved and NoChanges log
		/// nothing here but still update the recent list and back up; None returns at once.
		/// </summary>
		private static void ProcessSaveResult(SaveConnectionLogResult result, Connection connection, ConnectionEngine engine = null)
		{
			if (engine == null)
			engine = EngineCurrencyManager.CurrentUIEngine;

			switch (result)
			{
				case SaveConnectionLogResult.None:
				return;
				case SaveConnectionLogResult.Added:
				LogManager.LogConnectionAdded(connection);
				break;
				case SaveConnectionLogResult.Edited:
				LogManager.LogConnectionEdited(connection);
				if (connection.PermissionChanged)
				{
					LogManager.LogConnectionPermissionsChanged(connection);
				}
				break;
				case SaveConnectionLogResult.PasswordChanged:
				LogManager.LogConnectionPasswordChanged(connection);
				break;
				case SaveConnectionLogResult.EditedAndPasswordChanged:
				LogManager.LogConnectionEdited(connection);
				LogManager.LogConnectionPasswordChanged(connection);
				if (connection.PermissionChanged)
				{
					LogManager.LogConnectionPermissionsChanged(connection);
				}
				break;
			}

			if (string.IsNullOrEmpty(connection.CreationSource) || result != SaveConnectionLogResult.Added)
			{
				MRUConnectionManager.Add(connection);
			}
			DoBackup(engine, connection.IsChild ? connection.Parent : connection);
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread pool thread, so the view refresh is
		/// marshalled to the UI thread. The timer is stopped first, making each start fire once.
		/// </summary>
		private static void RefreshTimerOnTick(object sender, EventArgs eventArgs)
		{
			refreshTimer.Enabled = false;
			if (UIService.FrmMain == null)
				return;

			ThreadManager.Invoke(() =>
			{
				UIService.FrmMain.RefreshView(false);
			});

		}

		/// <summary>
		/// The list is marked dirty only when entries were actually removed.
		/// </summary>
		private static void RemoveConnectionsInGroup(Connection connectionGroup, InternalConnectionList result, bool dispose = false)
		{
			if (RemoveConnectionsInGroup(connectionGroup, result.List, dispose))
				result.MarkAsDirty();
		}

		/// <summary>
		/// Marks the list dirty and sorts nothing here. Inside a batch, or when the list is already
		/// dirty, nothing happens.
		/// </summary>
		private static void ReSortConnections(ConnectionEngine engine = null)
        {
            if (engine == null)
                engine = EngineCurrencyManager.CurrentUIEngine;

            if (DataSource.IsInBatch || engine.InternalConnectionList.IsDirty)
                return;
            engine.InternalConnectionList.MarkAsDirty();
        }

        /// <summary>
        /// Records an offline edit. Entries inserted offline keep that action; others become
        /// offline updates stamped with the local time. Outside the private vault, or in a team
        /// vault, the list is reloaded from the cache because no other cache update refreshes it.
        /// Without offline editing nothing is recorded.
        /// </summary>
        private static void SaveOfflineEdit(ConnectionEngine engine, Connection connection, bool refreshTree)
        {
            if (OfflineManager.IsOffline)
            {
                if (OfflineManager.AllowOfflineEdit)
                {
                    if (connection.OfflineAction != OfflineAction.OfflineInsert)
                    {
                        connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                        connection.UpdateDateTime = DateTime.Now;
                        connection.OfflineAction = OfflineAction.OfflineUpdate;
                    }

                    OfflineManager.SyncWithOffline(connection, engine.DataSource);
                    OpenedConnectionManager.UpdateConnectionInfo(connection);

                    if (PrivateConnectionManager.IsCurrent == false || engine.DataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Team)
                    {
                        //offline entries might be resolved via team online connections and no cache to update
                        //in such case, the UI needs to be manually updated manually
                        LoadConnectionsFromOffline(engine, true);
                    }

                    if (refreshTree)
                        UIService.FrmMain.LoadAllConnectionView(true);
                }
            }
        }


        /// <summary>
        /// Shows the loading dialog on the first load only, never for MongoDB or MDB, and returns
        /// whether it was shown so the caller hides only its own dialog.
        /// </summary>
        private static bool ShowFirstLoadWaitInProgress()
        {
            if ((DataSource.DataSourceType == DataSourceType.MongoDB) || (DataSource.DataSourceType == DataSourceType.MDB))
                return false;

            bool result = false;
            //only display  message when we have first load
            if (firstLoad)
            {
                result = true;
                UIService.ShowWaitProgress(string.Format(Properties.MsgResources.LoadingSessionsFromDataSourceX, DataSource.Name), 1000);
            }

            return result;
        }

        /// <summary>
        /// Starts the auto-refresh timer on the UI thread with at least 30 seconds. Example: an
        /// interval of 10 becomes 30, so Interval is 30000 milliseconds. The handler is removed
        /// before being added so it is attached once.
        /// </summary>
        private static void StartRefreshTimer()
        {
            if (!DataSource.IsAutoRefreshSupported)
                return;
            var seconds = DataSource.AutoRefreshInterval;
            if (seconds < 30)
                seconds = 30;

            ThreadManager.Invoke(() =>
            {

                try
                {
                    refreshTimer.Enabled = false;
                    refreshTimer.Interval = seconds * 1000;
                    refreshTimer.Elapsed -= RefreshTimerOnTick;
                    refreshTimer.Elapsed += RefreshTimerOnTick;
                    refreshTimer.Enabled = true;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            });
        }

        /// <summary>
        /// Applies offline edits after a ready load. A user cancel resets the engine, marks it not
        /// ready and forces a reload; any other error is rethrown out of LoadConnections.
        /// </summary>
        private static void SyncOfflineEdits(List<OfflineChange> offlineEdits, ConnectionEngine engine = null)
        {
            if (engine == null)
                engine = EngineCurrencyManager.CurrentUIEngine;

            if (offlineEdits == null)
                return;
            if (!IsReady)
                return;
            try
            {
                OfflineManager.SyncOfflineChanges(offlineEdits, true);
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    engine.Reset(true, true, true);
                    IsReady = false;
                    LoadedDataSourceID = Guid.NewGuid();
                }
                else
                {
                    throw;
                }
            }
        }

		/// <summary>
		/// Types without a descriptor are returned unchanged.
		/// </summary>
		private static Connection TransformConnection(Connection connection)
		{
			ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType);
			return descriptor == null ? connection : descriptor.TransformBeforeConnect(connection);
		}

		/// <summary>
		/// Anything other than an RDMO data source fails. Without the enterprise edition,
		/// Enterprise subscriptions are refused with a feature message.
		/// </summary>
		private static bool ValidateRDMODataSource(BaseConnectionDataSource connectionDataSource)
		{
			if (!(connectionDataSource is RDMOConnectionDataSource ds))
				return false;

			if (!RegistrationManager.IsEnterpriseEdition)
			{
				if (ds.SubscriptionType == RDMOSubscriptionType.Enterprise || ds.SubscriptionType == RDMOSubscriptionType.EnterpriseOrXPlus)
				{
					RegistrationManager.ShowFeatureNotSupported(string.Format(Properties.MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition, RegistrationManager.EnterpriseLabel));
					return false;
				}
			}

			return true;
		}

        private static void WaykSdkInit(string language)
        {
            nint i18n = Wayk.Native.NativeNow.NowI18n_Get(false);
            using (Utf8StringContainer language_str = language)
            {
                Wayk.Native.NativeNow.NowI18n_SetLanguage(i18n, (nint)language_str);
            }
            Wayk.Native.NativeNow.NowI18n_Init(i18n);
        }
    }
}
