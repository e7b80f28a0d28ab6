using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Security;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RecentlyManager;
using Daldevel.RemoteDesktopManager.Security;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Session;
using Daldevel.RemoteDesktopManager.Session.Implementations;
using Daldevel.RemoteDesktopManager.Utils;
using Daldevel.Utils;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static public partial class ConnectionManager
    {
        static private Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource currentDataSource = null;
        static private Guid currentDataSourceID = Guid.Empty;

        public static bool Loading { get; private set; }

        public static void ClearLoadedDataSource()
        {
            // A new random ID matches no data source, so the next LoadConnections call always
            // treats its source as a reload.
            LoadedDataSourceID = Guid.NewGuid();
        }

        public static bool LoadConnections(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource dataSource)
        {
            ConnectionEngine engine = dataSource.Engine;
            bool isUIEngine = engine == EngineCurrencyManager.CurrentUIEngine;
            if (isUIEngine)
            {
                LogManager.LogDebug(ProfileService.CLEAR, DebugLevel.Debug);
            }

            using (DebugStopwatchManager.Create($@"LoadConnections [{(isUIEngine ? "UI - " : string.Empty)}{dataSource.TypeName} : {dataSource}]{GetArchitectureText()}"))
            {
                // The refresh timer stays off while loading and is restarted only at the end when
                // IsReady is true, so a failed or cancelled load leaves periodic refresh stopped.
                refreshTimer.Enabled = false;
                List<OfflineChange> offlineEdits = null;
                bool reload = false;
                bool editsSynchroned = false;
                // Loading is cleared in the finally block, so it is reset on every return and
                // exception path.
                Loading = true;

                try
                {
                    // Reload means this source is not the one recorded by the last successful
                    // load. That covers a switched source and a prior ClearLoadedDataSource call.
                    reload = !IsLoadedDataSource(dataSource);

                    if (reload)
                    {
                        // Settings from a different source must not leak into this one, so they
                        // are cleared before any offline or policy check reads them.
                        engine.ClearDataSourceSettings();
                    }

                    // This return still passes through the finally block, so filtering, UI refresh
                    // and the IsReady bookkeeping run even when the offline prompt ends the load.
                    if (CheckPromptForOfflineMode(engine))
                        return reload;

                    if (OfflineManager.IsOffline)
                    {
                        // While offline, the offline cache is reloaded only when the list is empty
                        // or the source changed after the first load. Otherwise the in-memory
                        // entries are kept and only prepared for offline use.
                        if (engine.InternalConnectionList.Count == 0 || (!firstLoad && reload))
                        {
                            engine.Reset(true, true, true);
                            ClearLoadedDataSource();
                            return LoadConnectionsFromOffline(engine, true);
                        }

                        dataSource.Offline.PrepareConnections(engine.InternalConnectionList.List);

                        return false;
                    }

                    DoStartupDelay();

                    // Cached entries are discarded when the source changed, cannot merge
                    // incrementally, or reports the minimum cache version. Those are the cases
                    // where a merge against the old list cannot be trusted.
                    if (reload || !dataSource.SupportIntelligentCaching || dataSource.VersionEqual(BaseConnectionDataSource.MinVersion))
                    {
                        engine.Reset(true, true, true);

                        // A private vault load must not clear the synchronizer types that belong
                        // to the main vault.
                        if (!dataSource.PrivateVaultMode)
                        {
                            SyncTypeManager.Clear();
                        }
                    }

                    var forceFullRefresh = true;

                    // An enterprise source opened without the enterprise edition is emptied rather
                    // than loaded. forceFullRefresh stays true so the UI redraws the empty list.
                    if (dataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition)
                    {
                        engine.Reset(true, true, true);
                    }
                    else
                    {
                        // This is evaluated before the offline and cancel checks, because the
                        // check itself may change the source state that those checks read.
                        var hasSecurityChanged = HasSecurityChanged(dataSource);

                        if (dataSource.IsOffline)
                        {
                            LoadConnectionsFromOffline(engine, true);
                            // This returns true because switching to the offline cache always
                            // replaces the visible list.
                            return true;
                        }

                        if (dataSource.UserCancelled)
                        {
                            return false;
                        }

                        // After cache version checking if security cache is dirty we need to reload connection
                        var nonCachedData = HasChanged(dataSource) || hasSecurityChanged;

                        LogManager.LogDebug(DebugStopwatchManager.IndentMessage($@"reload: {reload} hasSecurityChanged: {hasSecurityChanged} hasChanged: {nonCachedData}"), DebugLevel.Debug);

                        if (reload || nonCachedData)
                        {
                            // Pending offline edits are captured before any reset can drop them.
                            // They are re-applied in the finally block by SyncOfflineEdits after
                            // the list is rebuilt.
                            offlineEdits = GetOfflineEdits(engine);
                            editsSynchroned = !ArrayUtils.IsNullOrEmpty(offlineEdits);

                            if (hasSecurityChanged && dataSource.IsAdvancedDataSource)
                            {
                                // When security changed and the source clears offline data on
                                // load, the offline cache and the list are wiped. A later load
                                // then cannot show entries filtered under the old rights.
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
                            
                            var firstLoadWaitInProgress = ShowFirstLoadWaitInProgress();

                            try
                            {
                                // After a security change the cached preload is skipped and
                                // everything comes from the data source.
                                if (!hasSecurityChanged)
                                {
                                    // If loaded offline security yields data source settings that
                                    // fail processing, the load stops with IsReady false. The
                                    // return value still reports whether the source changed.
                                    if (OfflineManager.LoadSecurity(dataSource) && !ProcessDataSourceSettings(engine))
                                    {
                                        IsReady = false;
                                        return reload;
                                    }

                                    // A preload that fails (for example a cache without a root
                                    // group) forces a full fetch and drops every cache that could
                                    // hold stale entries.
                                    if (!LoadConnectionsFromOffline(engine))
                                    {
                                        nonCachedData = true;
                                        dataSource.ResetConnectionCache();
                                        SecurityManager.ResetUserSecurityContextAndCaches();
                                        OfflineManager.Reset(dataSource);
                                    }
                                }

                                LoadConnectionsLogDebug(dataSource);

                                // nonCachedData decides whether entries are fetched at all. When
                                // it is false, only policies, security and vault access are
                                // revalidated.
                                LoadConnectionsFromDataSource(engine, nonCachedData);
                            }
                            finally
                            {
                                // The wait dialog is hidden only if this call showed it, so a
                                // dialog opened elsewhere is left alone.
                                if (firstLoadWaitInProgress)
                                {
                                    UIService.HideWaitProgress();
                                }
                            }
                        }
                        else
                        {
                            // Nothing changed, so the UI needs no full refresh unless user
                            // overrides were reloaded below.
                            forceFullRefresh = false;
                        }

                        // Overrides are checked even when the entries were unchanged, because they
                        // can change independently of the cache version.
                        if (LoadConnectionOverrides(dataSource))
                        {
                            forceFullRefresh = true;
                        }
                    }

                    return forceFullRefresh || editsSynchroned;
                }
                catch (Exception ex)
                {
                    if (!DataSource.HandleLoadError(ex))
                    {
                        LogManager.HandleException(ex);
                        return false;
                    }
                    else
                    {
                        // The error was handled as a load error. Readiness survives only if the
                        // user did not cancel or is still logged in. The caller is told to refresh
                        // whenever the source changed, the load is not ready, or the app went
                        // offline.
                        IsReady &= !dataSource.UserCancelled || dataSource.IsLogged;
                        return reload || !IsReady || OfflineManager.IsOffline;
                    }
                }
                finally
                {
                    Loading = false;
                    // This is an AND, so readiness is only ever lowered here, never raised. It
                    // also requires the source itself to be ready.
                    IsReady &= dataSource.IsReady && (!dataSource.UserCancelled || dataSource.IsLogged);

                    if (IsReady)
                    {
                        // The source is recorded as loaded only on success, so the next call after
                        // a failure is treated as a reload again.
                        LoadedDataSourceID = dataSource.ID;
                    }

                    RepositoryManager.InvokeRepositoryChanged();
                    UIService.FrmMain?.RefreshRepositories();

                    // The root master password check is skipped for the "none" vault. The ID is
                    // compared as text without case, matching how RepositoryID is stored.
                    if (!string.Equals(engine.RepositoryID, RepositoryManager.NoneRepositoryID.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        RepositoryManager.CheckRootMasterPassword(dataSource);
                    }

                    if (engine.InternalConnectionList != null)
                    {
                        // Filtering order: protected groups are injected, then data source
                        // security, role security and data source filters are applied. Protected
                        // groups are then extracted from the unfiltered and filtered sets. The
                        // engine list is then emptied and refilled, so it holds only entries
                        // visible to the user.
                        var connections = InjectProtectedGroups(dataSource, engine);
                        Connection[] filteredConnections = FilterSecurity(dataSource, connections, OfflineManager.IsOffline);
                        filteredConnections = SecurityRoleManager.FilterSecurity(filteredConnections);
                        filteredConnections = ApplyDataSourceFilters(dataSource, filteredConnections);

                        ExtractProtectedGroups(dataSource, connections, filteredConnections);

                        engine.Reset(false, false, false);
                        if (!ArrayUtils.IsNullOrEmpty(filteredConnections))
                        {
                            engine.InternalConnectionList.AddRange(filteredConnections);
                        }

                        // Synchronizers are bound to the filtered list, so hidden entries get
                        // none.
                        SyncTypeManager.SetSynchronizers(engine.InternalConnectionList.List);
                    }

                    SyncOfflineEdits(offlineEdits);

                    //Load favorites folders
                    FavoriteManager.LoadFolders(dataSource);

                    //Resort connection (if we reload, we want to maintain sorting order)
                    ReSortConnections();
                    
                    SecurityManager.ApplyDataSourceSettings(engine);
                    // This is cleared after any attempt, including a failed one, so later offline
                    // reloads use the reload rule in the offline branch.
                    firstLoad = false;

                    if (IsReady)
                    {
                        OfflineManager.ProcessOfflineData();
                        StartRefreshTimer();
                    }
                }
            }
        }

        public static void LoadDataSourceSettingsFromOffline(ConnectionEngine engine)
        {
            if (engine == null)
                return;

            engine.DataSourceSettings = OfflineManager.GetDataSourceSettings(engine);
        }

        public static bool LoadConnectionsFromOffline(ConnectionEngine engine, bool force = false)
        {
            var dataSource = engine?.DataSource;
            if (dataSource == null)
            {
                return false;
            }

            if (!dataSource.PrivateVaultMode)
            {
                LoadDataSourceSettingsFromOffline(engine);
            }
            
            // Without force, an engine that already has entries is left untouched and reported as
            // loaded.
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

            if (!OfflineManager.AllowOffline(dataSource, OfflineMode.Offline, true))
            {
                return true;
            }

            using (DebugStopwatchManager.Create($"{nameof(OfflineManager)}.{nameof(LoadConnections)}"))
            {
                ProfileService.LogDebug(DebugStopwatchManager.IndentMessage($@"Offline engine: {OptionManager.Options.OfflineEngineType}"), ProfilerLevel.Performance);

                var connections = OfflineManager.PreloadConnections(dataSource).ToList();

                if (force)
                {
                    engine.Reset(true, true, true);
                }

                if (!dataSource.PrivateVaultMode)
                {
                    var rootConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group);
                    // A cache without a group entry has no root. false tells LoadConnections to
                    // discard the caches and fetch everything.
                    if (rootConnection == null)
                        return false;

                    engine.RootConnection = rootConnection.Clone(true, true);
                }

                // Groups, shared templates and entries still pending creation are kept out of the
                // main list. Clones are added so the engine does not share objects with the
                // preloaded set.
                var filteredConnections = connections.Where(c => !c.SharedTemplate && c.ConnectionType != ConnectionType.Group && c.OfflineAction != OfflineAction.PendingCreate).Select(c => c.Clone(true, true)).ToArray();
                var cloned = PrepareConnectionList(dataSource, filteredConnections, true);

                engine.InternalConnectionList.AddRange(cloned);
                engine.InternalConnectionList.Sort();
                engine.Templates.Clear();
                engine.Templates.AddRange(connections.Where(c => c.SharedTemplate));

                BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"Preloaded: {engine.InternalConnectionList.Count}"), ProfilerLevel.OfflineManager);

                if (dataSource.CachingEnabled)
                {
                    LogConnectionCacheInfo(dataSource);
                }
            }
            
            return true;
        }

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
            if (engine?.DataSource == null)
                return;

            using (DebugStopwatchManager.Create($"LoadConnectionsFromDataSource"))
            {
                // Readiness starts false here, and every early return below leaves it false. Only
                // a completed fetch, or the no-change path, sets it true.
                IsReady = false;

                if (!ValidatePolicies(engine, hasChanged))
                    return;

                if (!LockManager.EnsureDataSourceUnlockedTwoFactor(engine.DataSource))
                    return;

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

                if (!DataSourceManager.UpgradeDatabase(engine.DataSource))
                {
                    return;
                }

                // A failed security load is raised as an exception rather than returned.
                // LoadConnections then routes it through HandleLoadError.
                if (!SecurityManager.LoadSecurity(engine.DataSource))
                    throw new UserSecurityConnectionException(string.Format(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials + "\r\n\r\n{0}", UIResources.lblUserName + ": " + SecurityManager.SecurityDataSource.CurrentLoggedUserName));

                if (!engine.SecurityProvider.Initialize(engine.DataSource, engine.SecurityProviderSettings))
                {
                    LogManager.LogDebug(MsgResources.UnableToInitializeTheSecurityProvider + "\r\n\r\n" + engine.SecurityProvider.Name, DebugLevel.Error);
                    return;
                }

                LoadConnectionsFromDataSourceLogMessages(engine);

                // The access-refused message is suppressed when access was already reported lost
                // or the source is going online. The flag is reset so the next loss is shown
                // again.
                if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser()))
                {
                    if (!SecurityManager.UserAlreadyLostAccess && !engine.DataSource.IsGoingOnline)
                    {
                        UIService.ShowMessage(MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator);
                    }

                    SecurityManager.UserAlreadyLostAccess = false;

                    return;
                }

                // When the "none" vault is selected but real vaults exist, the first vault by name
                // is selected and saved in the options.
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

                // If the user has no access to the selected vault and only the "none" vault
                // exists, the load falls back to it and forces a fetch. Otherwise the vault switch
                // runs on a delayed push, and this load is abandoned by the cancel exception so it
                // does not continue with the inaccessible vault.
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
                        var firstRepo = repositories.OrderBy(r => r.Name).First();
                        var repoID = firstRepo.ID;
                        var dataSourceID = engine.DataSource.ID;

                        ThreadManager.Push(() =>
                        {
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
                        connections = engine.DataSource.GetConnections();

                        // In case we were in error while trying to load the root node
                        engine.SetConnectionsPrivateVaultModeIfRequired();

                        if (!engine.DataSource.PrivateVaultMode)
                        {
                            // XML sources are marked ready, and may prompt once for a master key.
                            // The entry in the options list is then replaced by this instance so
                            // that the key state is kept.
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
                                        xmlDataSource.MasterKeyPassword = xmlDataSource.MasterKey.FromSecureString();
                                        DataSource.HasPromptedForMasterKey = true;
                                    }

                                    var ds = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == engine.DataSource.ID);
                                    OptionManager.Options.DataSourceList.Remove(ds);
                                    OptionManager.Options.DataSourceList.Add(xmlDataSource);
                                }
                            }
                        }

                        // A null result leaves IsReady false and skips the offline save.
                        if (connections == null)
                        {
                            LogManager.LogDebug(MsgResources.UnableToRetrieveEntries, DebugLevel.Error);
                            return;
                        }

                        if (!engine.DataSource.PrivateVaultMode)
                        {
                            // We need to retrieve this data before we do the event connection otherwise customFields from RootConnection won't be available and the autologon condition may fail on the first load.
                            // We pass mode equal offlineMode or null(DataSourceTable)
                            var rootConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && (c.OfflineAction == OfflineAction.PendingUpdate || c.OfflineAction == OfflineAction.PendingView || c.OfflineAction == OfflineAction.Update));
                            if (rootConnection != null)
                            {
                                engine.DataSource.Engine.RootConnection = rootConnection;
                            }
                        }
                    }

                    IsReady = true;

                    // The offline user name is filled only when empty, so an existing value is
                    // never overwritten.
                    if (string.IsNullOrEmpty(engine.DataSource.OfflineEngine.OfflineUserName))
                    {
                        engine.DataSource.OfflineEngine.OfflineUserName = engine.DataSource.Security.CurrentLoggedUserName;
                    }

                    // With caching, fetched entries are merged into the preloaded list. Without
                    // it, they replace the list.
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
                    // Nothing changed, so the preloaded entries stand as the loaded set.
                    IsReady = true;
                }

                // The offline cache is saved on both the fetch and no-change paths, but not after
                // any early return.
                OfflineManager.Save(engine.DataSource);
            }

        }

        private static bool IsLoadedDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            return LoadedDataSourceID == dataSource.ID;
        }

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

                // This always throws once the source is unreachable, even after going offline
                // successfully, so the current online load stops here.
                throw new UserCancelConnectionException();
            }

            if (CheckPromptForOfflineMode(engine))
                throw new UserCancelConnectionException();
        }

        private static bool LoadConnectionOverrides(BaseConnectionDataSource dataSource)
        {
            if (!HasConnectionOverridesChanged(dataSource))
                return false;

            using (DebugStopwatchManager.Create("Reload connection overrides"))
            {
                // We need to re-apply the user connection overrides
                ConnectionOverrideManager.ConnectionUserOverridesSaverString = dataSource.Security.GetConnectionOverrides();
                // Override mode is reset on every entry so that the newly read overrides are
                // applied again.
                dataSource.Engine.InternalConnectionList.List.ForEach(c => c.ResetOverrideMode());
                return true;
            }
        }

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

            // In manual or granular mode, the caching type is logged in place of the mode.
            string text = (dataSource.OfflineMode == OfflineMode.Manual || dataSource.OfflineMode == OfflineMode.Granular) ?
                     LocalizationManager.GetEnumText(dataSource.SessionCachingType) : LocalizationManager.GetEnumText(dataSource.OfflineMode);

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblDataSourceConfig}: {text,10}"), ProfilerLevel.OfflineManager);

            // A missing vault counts as allowing offline use.
            text = (dataSource.Repository == null || dataSource.Repository.IsAllowedOffline) ? UIResources.lblAllowOffline : BusinessResources.OfflineMode_Disabled;
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($@"> {UIResources.lblVault} : {text,10}"), ProfilerLevel.OfflineManager);
        }
    }
}
