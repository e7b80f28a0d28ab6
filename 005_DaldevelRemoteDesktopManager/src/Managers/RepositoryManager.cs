/*
 * Tracks the repositories of the current connection data source and keeps the current repository
 * ID on ConnectionManager.DataSource. It caches the full repository list, builds a sorted list
 * filtered by user access, checks per-repository master passwords and moves connections from one
 * repository to another. The full list comes from the security data source and is reused while its
 * cache ID matches or for 30 seconds; the filtered list is built by Refresh. SaveRepository,
 * DeleteRepository and ResetCache clear both lists so the next read reloads them. Setting
 * RepositoryID raises RepositoryChanged only when the stored ID actually changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.Drawing;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RepositoryManager
    {
        /// <summary>
        /// Measures the age of allRepositories; while it runs and reads 30 seconds or less, the
        /// cached list is reused even if the connection cache ID has changed.
        /// </summary>
        private static readonly Stopwatch repositoryCacheStopwatch = new Stopwatch();
        /// <summary>
        /// Full repository list from the security data source, not filtered by access; null means
        /// not loaded, which forces the next GetAllRepositories call to fetch it again.
        /// </summary>
        private static RepositoryEntity[] allRepositories;
        /// <summary>
        /// ConnectionCacheID of the data source at the moment allRepositories was loaded, used as
        /// the first cache-hit test.
        /// </summary>
        private static string allRepositoriesCacheID;
        /// <summary>
        /// Access-filtered, sorted list built by Refresh; stays null until Refresh runs and is set
        /// back to null by ResetCache.
        /// </summary>
        private static RepositoryEntity[] repositories;
        /// <summary>
        /// Lock state for each repository ID, created on first use through RepositorySecurities and
        /// searched by GetRepositorySecurity.
        /// </summary>
        private static List<RepositorySecurity> repositorySecurities;
        /// <summary>
        /// Repositories the current user may open; HasAccessToRepository matches IDs against this
        /// array.
        /// </summary>
        private static Business.Repository[] userRepositoryInfos = new Business.Repository[0];

        static RepositoryManager()
        {
            // Seeds the access list with one entry for the default repository (Guid.Empty), so the
            // default passes HasAccessToRepository until the internal setter replaces the list.
            UserRepositoryInfos = new [] { new Business.Repository(Guid.Empty) };
            GlobalRepositoryID = new Guid("00000000-0000-0000-0000-000000910BA1");
        }

        public static event EventHandler RepositoryChanged;

        public static string DefaultName => UIResources.lblDefault;

        public static Guid DefaultRepositoryID => Guid.Empty;

        /// <summary>
        /// Lowercase text form of the default ID, matching the lowercase form that the RepositoryID
        /// getter returns.
        /// </summary>
        public static string DefaultRepositoryIDString => Guid.Empty.ToString().ToLowerInvariant();

        public static Guid GlobalRepositoryID { get; private set; }

        /// <summary>
        /// True only after Refresh has produced at least two entries; a failed or empty load yields
        /// the single none entry and so false.
        /// </summary>
        public static bool HasMultipleRepositories => repositories != null && repositories.Length > 1;

        public static bool IsCurrentDefault => IsDefault(RepositoryID);

        public static bool IsGetRepositoryNameSupported => ConnectionManager.DataSource.Security.IsGetRepositoryNameSupported;

        public static bool IsLocked { get; set; }

        /// <summary>
        /// Ordinal comparison; it works because Guid.ToString and the RepositoryID getter both give
        /// lowercase text.
        /// </summary>
        public static bool IsNoneRepositoryCurrent => String.Equals(RepositoryID, NoneRepositoryID.ToString());

        /// <summary>
        /// False when there is no data source, so every method guarded by IsSupported falls back to
        /// its empty result.
        /// </summary>
        public static bool IsSupported => ConnectionManager.DataSource?.Security.IsRepositorySupported == true;

        public static bool IsTransferRepositorySupported => ConnectionManager.IsReady && !OfflineManager.IsOffline && IsSupported && ConnectionManager.DataSource.Security.IsTransferRepositorySupported;

        public static bool KeepOfflineMode { get; set; }

        public static Guid NoneRepositoryID => new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");

        /// <summary>
        /// Never null: returns an empty array before Refresh has run.
        /// </summary>
        public static RepositoryEntity[] Repositories => repositories ?? new RepositoryEntity[0];

        public static RepositoryEntity Repository
        {
            get
            {
                if (Repositories == null)
                {
                    return null;
                }

                // Looks the current ID up in the filtered list, so the result is null when Refresh
                // has not loaded it or the user has no access to it.
                return Repositories.FirstOrDefault(c => c.IDString == RepositoryID);
            }
        }

        public static string RepositoryID
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                {
                    return String.Empty;
                }

                // Returns an empty string without a data source; an empty stored ID means the
                // default repository and comes back as the lowercase Guid.Empty string.
                return String.IsNullOrEmpty(ConnectionManager.DataSource.RepositoryID) ? DefaultRepositoryIDString : ConnectionManager.DataSource.RepositoryID.ToLowerInvariant();
            }
            set
            {
                if (ConnectionManager.DataSource == null)
                {
                    return;
                }

                // While offline, switching to a repository with no offline data is refused; the
                // warning is shown only on the main thread, and the stored ID stays unchanged.
                if (OfflineManager.IsOffline && !OfflineManager.OfflineModeAvailable(ConnectionManager.DataSource, true, value))
                {
                    if (ThreadManager.IsMainThread)
                    {
                        UIService.ShowWarningMessage(MsgResources.VaultNotAvailableOffline, false);
                    }
                    return;
                }

                // The ID is stored in lowercase so that the getter and the ordinal comparisons
                // elsewhere match.
                value = value?.ToLowerInvariant();
                // Computed before the assignment so the event below fires only on a real change;
                // it compares the stored text as is, so stored "ABC" against new "abc" counts as
                // different.
                var repoIdIsDifferent = ConnectionManager.DataSource.RepositoryID != value;
                // The offline engine's security and web server info are kept from before the
                // switch so they can be put back onto the engine read after it.
                var originalSecurityInfo = ConnectionManager.DataSource.OfflineEngine?.SecurityInfoObject;
                var originalWebServerInfo = ConnectionManager.DataSource.OfflineEngine?.WebServerInfo;
                // A value that does not parse as a GUID, null included, leaves the data source
                // with no Repository entity.
                ConnectionManager.DataSource.Repository = Guid.TryParse(value, out var valueAsGuid) ? GetRepository(valueAsGuid) : null;
                ConnectionManager.DataSource.RepositoryID = value;

                // When offline data is saved on configuration changes, the engine's version and
                // cache ID are copied onto the data source and the earlier security info is
                // restored before saving.
                if (OfflineManager.AllowOffline(OfflineMode.OnConfigChange))
                {
                    var offlineEngine = ConnectionManager.DataSource.OfflineEngine;
                    if (offlineEngine != null)
                    {
                        ConnectionManager.DataSource.ConnectionCacheVersion = offlineEngine.Version;
                        ConnectionManager.DataSource.ConnectionCacheID = offlineEngine.CacheID.ToString();

                        if (originalSecurityInfo != null)
                        {
                            // The earlier security info is restored only when the engine lost it
                            // or now carries a different offline hash.
                            if (offlineEngine.SecurityInfoObject == null || offlineEngine.SecurityInfoObject.OfflineHash != originalSecurityInfo.OfflineHash)
                            {
                                offlineEngine.OfflineHash = originalSecurityInfo.OfflineHash;
                                offlineEngine.SecurityInfoObject = originalSecurityInfo;
                            }
                        }

                        if (originalWebServerInfo != null)
                        {
                            offlineEngine.WebServerInfo = originalWebServerInfo;
                        }
                    }

                    OfflineManager.Save(ConnectionManager.DataSource);
                }

                if (repoIdIsDifferent)
                {
                    // The event sender is the entity from the filtered list, which can be null if
                    // Refresh has not loaded it.
                    InvokeRepositoryChanged(Repository);
                }
            }
        }

        public static string RepositoryName => GetRepositoryName(RepositoryID);

        /// <summary>
        /// Created on first read, so callers can add entries without a null check.
        /// </summary>
        public static List<RepositorySecurity> RepositorySecurities => repositorySecurities ?? (repositorySecurities = new List<RepositorySecurity>());

        public static bool RepositorySwitchSupported
        {
            get
            {
                // Both guards are needed because the support check and the data source can each be
                // missing.
                if (!IsSupported || ConnectionManager.DataSource == null)
                {
                    return false;
                }

                return ConnectionManager.DataSource.Security.IsRepositorySwitchSupported;
            }
        }

        public static Business.Repository[] UserRepositoryInfos
        {
            get => userRepositoryInfos;
            internal set => userRepositoryInfos = value;
        }

        /// <summary>
        /// Null when no data source is connected; the methods using it return a failure value in
        /// that case.
        /// </summary>
        private static SecuritySubDataSource SecurityDataSource => ConnectionManager.DataSource?.Security;

        /// <summary>
        /// Returns true only when, after the refresh, the current ID equals the requested one. A
        /// private vault ID switches the view instead and returns false, as does asking for the
        /// repository that is already current. Compared case-insensitively.
        /// </summary>
        public static bool ChangeRepository(Guid repositoryID)
        {
            if (!IsSupported)
            {
                return false;
            }

            if (IsPrivateVault(repositoryID))
            {
                SelectPrivateVault();
                return false;
            }

            if (String.Equals(ConnectionManager.DataSource.RepositoryID, repositoryID.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // May be refused while offline; the final comparison then returns false.
            RepositoryID = repositoryID.ToString();

            // KeepOfflineMode is set only for the duration of the refresh and cleared in finally,
            // even if the refresh throws.
            KeepOfflineMode = OfflineManager.IsOffline;
            try
            {
                ActionService.RefreshConnections(false, false, false, true, null, RefreshConnectionsMode.Normal);
                // Both sides are lowercase, because Guid.ToString gives lowercase and the getter
                // lowercases the stored ID.
                return RepositoryID == repositoryID.ToString();
            }
            finally
            {
                KeepOfflineMode = false;
            }
        }

        /// <summary>
        /// Clears the lock and then validates; on failure it locks, marks the connection not ready
        /// and flags the data source as cancelled by the user.
        /// </summary>
        public static void CheckRootMasterPassword(BaseConnectionDataSource dataSource)
        {
            IsLocked = false;
            if (ValidateMasterPassword(dataSource))
            {
                return;
            }

            IsLocked = true;
            ConnectionManager.IsReady = false;
            dataSource.UserCancelled = true;
        }

        /// <summary>
        /// The cache is reset in finally, so both repository lists are reloaded whether the delete
        /// succeeds, fails or throws.
        /// </summary>
        public static bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            try
            {
                return SecurityDataSource.DeleteRepository(repositoryID, newRepositoryID);
            }
            finally
            {
                ResetCache();
            }
        }

        /// <summary>
        /// With clone false the cached instances themselves are returned, so callers must not
        /// change them; GetRepository and the name lookups pass false and read or clone only.
        /// </summary>
        public static RepositoryEntity[] GetAllRepositories(bool clone = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported)
            {
                return new RepositoryEntity[0];
            }

            // Offline, or while going back online, the offline copy is used and the cache is
            // neither read nor filled.
            if (OfflineManager.IsOffline || ConnectionManager.DataSource.IsGoingOnline)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            if (!ConnectionManager.IsReady)
            {
                return new RepositoryEntity[0];
            }

            // Cache hit when the cache ID is non-empty and unchanged, or within 30 seconds of
            // loading. Example: loaded at 0 s with ID "A"; at 20 s with ID "B" the cache is still
            // used; at 40 s with ID "B" it is fetched again.
            if (allRepositories != null)
            {
                if (!string.IsNullOrEmpty(ConnectionManager.DataSource.ConnectionCacheID) && allRepositoriesCacheID == ConnectionManager.DataSource.ConnectionCacheID)
                {
                    return GetRepositoriesFromCache(true, clone);
                }

                if (repositoryCacheStopwatch.IsRunning && repositoryCacheStopwatch.ElapsedMilliseconds <= 30 * 1000)
                {
                    return GetRepositoriesFromCache(true, clone);
                }
            }

            // Repeats the offline test so a list is still returned if the state changed after the
            // first check; a data source that is not ready also falls back to the offline copy.
            if (OfflineManager.IsOffline)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            if (!ConnectionManager.DataSource.IsReady)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            allRepositories = SecurityDataSource.GetRepositories(true);

            // A null result leaves allRepositories null and the stopwatch untouched, so the next
            // call tries the fetch again.
            if (allRepositories == null)
            {
                return new RepositoryEntity[0];
            }

            // Records the cache ID and restarts the 30-second window used by the hit test above.
            allRepositoriesCacheID = ConnectionManager.DataSource.ConnectionCacheID;
            repositoryCacheStopwatch.Restart();
            return GetRepositoriesFromCache(true, clone);
        }

        /// <summary>
        /// Builds a fresh entry on each call, with its ID taken from the business repository
        /// service rather than the NoneRepositoryID property.
        /// </summary>
        public static RepositoryEntity GetNoneRepository()
        {
            return new RepositoryEntity()
            {
                Name = UIResources.lblNone,
                ID = BusinessManager.RepositoryService.NoneRepositoryID
            };
        }

        public static Business.Repository[] GetRepositoriesFromRole(string roleID)
        {
            if (!IsSupported)
            {
                return new Business.Repository[0];
            }

            // An unknown role gives an empty array rather than null, so callers can iterate the
            // result directly.
            var roleEntity = RoleManager.GetRole(roleID, true);

            if (roleEntity == null)
            {
                return new Business.Repository[0];
            }

            return roleEntity.UserSecurity.GetRepositories();
        }

        public static RepositoryEntity GetRepository(Guid? repositoryId)
        {
            if (!IsSupported)
            {
                return null;
            }

            // The none ID never appears in the data source list, so a synthetic entry is returned
            // for it.
            if (repositoryId == NoneRepositoryID)
            {
                return GetNoneRepository();
            }

            repositoryId = repositoryId ?? Guid.Empty;
            // Null means the default repository; the uncloned list is searched and only the match
            // is cloned, so the caller gets its own copy, or null if no repository has that ID.
            return GetAllRepositories(false).FirstOrDefault(e => e.ID == repositoryId)?.Clone();
        }

        public static string GetRepositoryName(string repositoryId)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }

            if (repositoryId == null)
            {
                // A null ID resolves to the default repository's name.
                return GetRepositoryName(Guid.Empty);
            }

            return GetRepositoryName(repositoryId.ToGuid());
        }

        public static string GetRepositoryName(Guid? repositoryId)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }

            repositoryId = repositoryId ?? Guid.Empty;
            // Returns an empty string, never null, when no repository has the ID.
            return GetAllRepositories(false).FirstOrDefault(e => e.ID == repositoryId)?.Name ?? string.Empty;
        }

        public static Drawing.Image GetRepositorySmallImage(string repositoryId, bool isPrivate = false)
        {
            if (!IsSupported)
            {
                return null;
            }

            // The private flag takes precedence over the ID and always yields the private vault
            // icon.
            if (isPrivate)
            {
                return ImageResources.GetSvgSmallImage(SvgNames.PrivateVaultRepository, ImagePaletteType.Neutral);
            }

            if (repositoryId == null)
            {
                // A null ID is resolved as the default repository through one recursive call.
                return GetRepositorySmallImage(Guid.Empty.ToString());
            }

            // Returns null when no repository has the ID, so callers must allow for a missing
            // icon.
            var repo = GetRepository(repositoryId.ToGuid());
            if (repo == null)
            {
                return null;
            }

            return repo.SmallImage;
        }

        public static bool HasAccessToRepository(string repositoryID)
        {
            // Access is granted outright when repositories are unsupported, the user is an
            // administrator or the ID is the none ID.
            if (!IsSupported || SecurityManager.IsAdministrator || String.Equals(repositoryID, NoneRepositoryID.ToString()))
            {
                return true;
            }

            // When the server checks repository access itself, the client-side list is not
            // consulted.
            if (ConnectionManager.DataSource.Security.IsRepositoryAccessServerSide)
            {
                return true;
            }

            if (UserRepositoryInfos == null)
            {
                return false;
            }

            Guid repositoryIDGuid;

            // Empty text means the default repository and text that is not a GUID is denied.
            // Example: "" with only the seeded Guid.Empty entry in UserRepositoryInfos gives true.
            if (String.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else if (!Guid.TryParse(repositoryID, out repositoryIDGuid))
            {
                return false;
            }

            return UserRepositoryInfos.Any(r => r.ID == repositoryIDGuid);
        }

        /// <summary>
        /// Same ID rules as HasAccessToRepository, plus the repository must be present in the full
        /// list, which may come from the cache or the offline copy.
        /// </summary>
        public static bool HasAccessToRepositoryAndExists(string repositoryID)
        {
            if (!HasAccessToRepository(repositoryID))
            {
                return false;
            }

            Guid repositoryIDGuid;

            if (String.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else if (!Guid.TryParse(repositoryID, out repositoryIDGuid))
            {
                return false;
            }

            return GetAllRepositories(false).Any(r => r.ID == repositoryIDGuid);
        }

        public static void InvokeRepositoryChanged(RepositoryEntity repositoryChanged)
        {
            // The entity is passed as the sender, and it may be null.
            RepositoryChanged?.Invoke(repositoryChanged, EventArgs.Empty);
        }

        public static bool IsCurrentRepository(string dataSourceId, string repositoryId)
        {
            // Returns false for any data source other than the current one, whatever the
            // repository ID.
            if (ConnectionManager.DataSourceID != dataSourceId)
            {
                return false;
            }

            // Null or empty is treated as the default repository; the comparison below is ordinal,
            // so only lowercase IDs can match.
            if (String.IsNullOrEmpty(repositoryId))
            {
                repositoryId = DefaultRepositoryIDString;
            }

            if (RepositoryID != repositoryId)
            {
                return false;
            }

            return true;
        }

        public static bool IsDefault(string repositoryId)
        {
            // Null and empty both mean the default repository; other text is compared without
            // regard to case.
            if (String.IsNullOrEmpty(repositoryId))
            {
                return true;
            }

            return string.Equals(repositoryId, DefaultRepositoryIDString, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsPrivateVault(Guid repositoryId)
        {
            // A private vault is the repository whose ID equals the current user's info ID; with
            // no user info nothing counts as private.
            if (SecurityManager.UserInfoID == null)
            {
                return false;
            }

            return repositoryId == SecurityManager.UserInfoID;
        }

        public static bool IsRepositoryEmpty(Guid repositoryID)
        {
            // Returns false, not true, when there is no data source.
            if (SecurityDataSource == null)
            {
                return false;
            }

            return SecurityDataSource.IsRepositoryEmpty(repositoryID);
        }

        /// <summary>
        /// Builds the filtered list only once unless force is set; it reads the data source
        /// directly and does not use the allRepositories cache.
        /// </summary>
        public static void Refresh(bool force = false)
        {
            if (!IsSupported)
            {
                repositories = new RepositoryEntity[0];
                return;
            }

            if (repositories != null && !force)
            {
                return;
            }

            RepositoryEntity[] dataSourceRepositories;

            if (OfflineManager.IsOffline)
            {
                dataSourceRepositories = OfflineManager.GetOfflineRepositories();
            }
            else
            {
                dataSourceRepositories = ConnectionManager.DataSource.Security.GetRepositories(true);
                // Each online load also refreshes the offline copy, so offline mode later sees
                // this list.
                OfflineManager.SaveOfflineRepositories(dataSourceRepositories);
            }

            // An empty load leaves a single none entry, so Repositories is never empty after a
            // refresh.
            if (ArrayUtils.IsNullOrEmpty(dataSourceRepositories))
            {
                repositories = new[] { GetNoneRepository() };
                return;
            }

            // Sorting by the boolean descending puts the default repository (Guid.Empty) first and
            // orders the rest by name.
            var allRepositoryAvailable = dataSourceRepositories.OrderByDescending(r => r.ID == Guid.Empty).ThenBy(r => r.Name).ToList();

            // Walks backward so removals do not shift the entries that have not been checked yet.
            for (int i = allRepositoryAvailable.Count - 1; i >= 0; i--)
            {
                var repo = allRepositoryAvailable[i];
                if (!HasAccessToRepository(repo.IDString))
                {
                    allRepositoryAvailable.Remove(repo);
                }
            }

            // If access filtering removed everything, the none entry is used as well.
            if (ArrayUtils.IsNullOrEmpty(allRepositoryAvailable))
            {
                repositories = new[] { GetNoneRepository() };
                return;
            }

            repositories = allRepositoryAvailable.ToArray();
        }

        public static bool RepositoryExists(string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            // IDs are compared as text, ignoring case.
            return manager.GetAllRepositories().Any(r => String.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool RepositoryNameExists(string name, string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            var repositories = manager.GetAllRepositories();
            // An empty name returns true, exactly as if the name were already taken.
            if (String.IsNullOrEmpty(name))
            {
                return true;
            }

            // The repository with the given ID is skipped, so keeping a repository's own name is
            // no clash. Example: renaming repository X to "Lab" is only a clash when another
            // repository is already named "lab" in any casing.
            return repositories.Any(r => !String.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase) && String.Compare(r.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Stops and zeroes the stopwatch and nulls both lists, so the next GetAllRepositories
        /// fetches again and the next Refresh rebuilds.
        /// </summary>
        public static void ResetCache()
        {
            repositoryCacheStopwatch.Stop();
            repositoryCacheStopwatch.Reset();
            allRepositories = null;
            repositories = null;
        }

        public static SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            if (SecurityDataSource == null)
            {
                return SaveDataRowResult.Error;
            }

            try
            {
                return SecurityDataSource.SaveRepository(repository);
            }
            finally
            {
                // Reset in finally so the saved data is reloaded even if the save throws.
                ResetCache();
            }
        }

        public static void SelectPrivateVault()
        {
            if (PrivateConnectionManager.IsCurrent)
            {
                return;
            }

            // Switching the view mode is the only step taken; the repository ID is not changed
            // here.
            UIService.ViewMode = ViewMode.Private;
        }

        public static void SetForcePrompt(BaseConnectionDataSource datasource = null)
        {
            // Only an entry that is already locked gets ForcePrompt, which lets
            // ValidateMasterPassword prompt again instead of failing at once.
            var repositorySecurity = GetRepositorySecurity(datasource);
            if (repositorySecurity == null)
            {
                return;
            }

            if (!repositorySecurity.Locked)
            {
                return;
            }

            repositorySecurity.ForcePrompt = true;
        }

        /// <summary>
        /// Moves connections to the destination repository, remotely if the data source supports
        /// it, otherwise one save at a time. Groups are queued first, and a group whose name
        /// changes in the destination has its new path applied to the entries beneath it.
        /// </summary>
        public static void Transfer(Business.Connection[] source, Guid sourceRepositoryID, Guid destinationRepositoryID)
        {
            if (ArrayUtils.IsNullOrEmpty(source))
            {
                return;
            }

            var securityDataSource = DataSourceManager.GetCurrentDataSource().Security;

            // The remote path lets the data source move everything and then only refreshes the
            // connection list.
            if (securityDataSource.IsTransferRepositoryRemote)
            {
                securityDataSource.TransferConnectionsRemotely(source, sourceRepositoryID, destinationRepositoryID);
                ThreadManager.Invoke(() =>
                {
                    ActionService.RefreshConnections(false, false, true, false, null, RefreshConnectionsMode.Normal);
                }, false);
                return;
            }


            var movedConnections = new List<Business.Connection>();
            var movedEntriesInSameFolder = new Dictionary<Guid, List<Business.Connection>>();
            var unprocessedConnections = new List<Business.Connection>();
            var unprocessedGroupToEdit = new List<Business.Connection>();
            var movingByFolder = new Dictionary<string, List<Guid>>();

            // Deep copies are worked on, so the caller's array entries are not changed.
            source = source.Select(s => s.Clone(true)).ToArray();
            foreach (var s in source)
            {
                if (s.ConnectionType == ConnectionType.Group)
                {
                    movedConnections.Add(s);
                    RegisterGroupAndID(movingByFolder, s);
                }
                else if (s.IsShortcut)
                {
                    // Shortcut entries sharing one connection ID are gathered so each underlying
                    // connection is handled once.
                    if (!movedEntriesInSameFolder.ContainsKey(s.ID))
                    {
                        movedEntriesInSameFolder.Add(s.ID, new List<Business.Connection>());
                    }

                    movedEntriesInSameFolder[s.ID].Add(s);
                }
                else
                {
                    unprocessedConnections.Add(s);
                    RegisterGroupAndID(movingByFolder, s);
                }
            }

            foreach (var entriesGuidInSameFolder in movedEntriesInSameFolder.Keys)
            {
                var entries = movedEntriesInSameFolder[entriesGuidInSameFolder];
                var con = entries.First();

                // When every folder of the connection is selected, the whole connection moves and
                // is registered under all its groups.
                if (con.Groups.Length == entries.Count)
                {
                    unprocessedConnections.Add(con);
                    RegisterGroupAndID(movingByFolder, con, true);
                }
                else
                {
                    // Otherwise the connection is split. Example: groups "A;B;C" with A and C
                    // selected gives a new copy in "A;C" and leaves the original in "B".
                    var listOfOrigineGroup = con.Groups.ToList();
                    var listOfNewGroup = new List<string>();
                    foreach (var enf in entries)
                    {
                        listOfOrigineGroup.Remove(enf.GroupMain);
                        listOfNewGroup.Add(enf.GroupMain);
                    }

                    var newCon = con.Clone();
                    var oldCon = EngineCurrencyManager.DataSourceEngine.FindConnection(entriesGuidInSameFolder);
                    // Aggregate joins the remaining folder names with ';' and needs at least one
                    // name in each list.
                    newCon.Group = listOfNewGroup.Aggregate((p, n) => p + ";" + n);
                    oldCon.Group = listOfOrigineGroup.Aggregate((p, n) => p + ";" + n);
                    var idCon = con.Clone(true);
                    idCon.Group = newCon.Group;
                    RegisterGroupAndID(movingByFolder, idCon, true);

                    unprocessedConnections.Add(newCon);
                    unprocessedGroupToEdit.Add(oldCon);

                }
            }

            // A group whose contents are all being moved, its subfolders included, is queued as
            // is; otherwise a copy is queued.
            foreach (var group in movedConnections)
            {
                var connections = EngineCurrencyManager.DataSourceEngine.FindConnectionsInGroup(group.GroupMain).ToList();

                // Matches the folder itself and any path under it, with the backslash preventing
                // "Web" from matching "Web2".
                foreach (var pathFolder in movingByFolder.Keys.Where(c => c == group.GroupMain || c.StartsWith(group.GroupMain + "\\")).ToArray())
                {
                    foreach (var id in movingByFolder[pathFolder])
                    {
                        connections.Where(c => c.ID == id).ToArray().ForEach(i => connections.Remove(i));
                    }
                }

                if (connections.Count == 0)
                {
                    unprocessedConnections.Add(group);
                    continue;
                }

                unprocessedConnections.Add(group.Clone());
            }

            // The trimmed originals are saved before the repository switch so they stay in the
            // source repository.
            unprocessedGroupToEdit.ForEach(c => ConnectionManager.SaveConnection(
                ConnectionManager.DataSource,
                c, destination: ConnectionDataSourceDestination.Database));

            // Groups come first and are then ordered by path, so parent folders are saved before
            // their children and before plain entries.
            var queue = unprocessedConnections.OrderBy(t => t.ConnectionType == ConnectionType.Group ? 0 : 1).ThenBy(c => c.Group);

            ThreadManager.Invoke(() =>
            {
                // Switching to the destination before saving sends the saves below to that
                // repository.
                ChangeRepository(destinationRepositoryID);
                UIService.FrmMain.RefreshRepositories();
            }, false);

            // Pairs of old and new folder paths, recorded when a group is renamed to avoid a name
            // clash in the destination.
            var keysToSwap = new List<(string searchKey, string replaceKey)>();

            foreach (var c in queue)
            {
                // When nothing matches, the default tuple leaves both keys null.
                var swap = keysToSwap.FirstOrDefault(x => c.Group == x.searchKey || c.Group.StartsWith(x.searchKey + "\\"));
                var searchKey = swap.searchKey;
                var replaceKey = swap.replaceKey;

                if (!string.IsNullOrWhiteSpace(replaceKey))
                {
                    // Only the first occurrence is replaced. Example: with ("Prod", "Prod2")
                    // recorded, "Prod\Web" becomes "Prod2\Web".
                    var regex = new Regex(Regex.Escape(searchKey));
                    c.Group = regex.Replace(c.Group, replaceKey, 1);
                }

                // Both keys are equal only when no rename matched, so groups already moved under a
                // renamed parent are not renamed again.
                if (c.ConnectionType == ConnectionType.Group && searchKey == replaceKey)
                {
                    var currentName = c.Name;

                    c.Name = ConnectionManager.FormatCopyName(c.Name, c.ConnectionType, c.ParentGroupName);

                    if (currentName != c.Name)
                    {
                        var id = c.Group;
                        // The last segment of the path is replaced by the new name, and the old
                        // and new paths are recorded for the entries that follow.
                        var groupSplit = c.Group.Split(new char[] { '\\' });
                        groupSplit[groupSplit.Length - 1] = c.Name;
                        c.Group = Path.Combine(groupSplit);

                        keysToSwap.Add((id, c.Group));
                    }
                }

                // Every queued entry is stamped with the destination ID and saved to the database.
                c.RepositoryID = destinationRepositoryID.ToString();
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, c, destination: ConnectionDataSourceDestination.Database);
            }

            // A server data source also has its server-side cache cleared so the moved entries are
            // shown.
            if (ConnectionManager.DataSource.DataSourceType == DataSourceType.Server)
            {
                ((Business.DataSources.IRDMSConnectionDataSource)ConnectionManager.DataSource).Client.ResetServerCache();
            }

            ThreadManager.Invoke(() =>
            {
                ActionService.RefreshConnections(false, false, true, false, null, RefreshConnectionsMode.Normal);
            }, false);
        }

        /// <summary>
        /// A null entry is ignored; otherwise the lock and the forced prompt are cleared and the
        /// given hash is stored as the last confirmed one.
        /// </summary>
        public static void UnlockRepository(RepositorySecurity repository, byte[] hash)
        {
            if (repository == null)
            {
                return;
            }

            repository.Locked = false;
            repository.ForcePrompt = false;
            repository.LastConfirmedPasswordHash = hash;
        }

        /// <summary>
        /// Returns true when the repository needs no password, is not found, has no hash or is
        /// unlocked by a correct password. It returns false at once for a repository locked without
        /// ForcePrompt, and also when the user cancels the prompt.
        /// </summary>
        public static bool ValidateMasterPassword(BaseConnectionDataSource datasource = null)
        {
            if (datasource == null)
            {
                datasource = ConnectionManager.DataSource;
            }

            // Private vault mode or a disabled master password needs no check.
            if (datasource.PrivateVaultMode || !datasource.MasterPasswordEnabled)
            {
                return true;
            }

            var repositorySecurity = GetRepositorySecurity(datasource);
            if (repositorySecurity != null && repositorySecurity.Locked && !repositorySecurity.ForcePrompt)
            {
                return false;
            }

            // The first check of a repository creates its entry, keeping it in
            // RepositorySecurities for later calls.
            if (repositorySecurity == null)
            {
                repositorySecurity = new RepositorySecurity(datasource.RepositoryID.ToGuid(), true, new byte[0]);
                RepositorySecurities.Add(repositorySecurity);
            }

            var repository = GetRepository(repositorySecurity.ID);
            // A repository that is not found is unlocked rather than blocked.
            if (repository == null)
            {
                repositorySecurity.Locked = false;
                return true;
            }

            repositorySecurity.ForcePrompt = false;
            // A stored master hash that differs from the last confirmed one locks the repository
            // again; a missing hash counts as empty.
            if (!repositorySecurity.LastConfirmedPasswordHash.SequenceEqual(repository.RepositorySettings.MasterPasswordHash ?? new byte[0]))
            {
                repositorySecurity.Locked = true;
            }

            if (!repositorySecurity.Locked)
            {
                return true;
            }

            var hash = repository.RepositorySettings.MasterPasswordHash;
            // With no master hash set there is nothing to verify, so the entry is unlocked.
            if (hash == null || hash.Length == 0)
            {
                UnlockRepository(repositorySecurity, repositorySecurity.LastConfirmedPasswordHash);
                return true;
            }

            string password;
            do
            {
                // Prompts until the password matches; an empty entry or a cancelled dialog returns
                // false and leaves the repository locked.
                password = UIService.ShowVaultLogin(repository.Name, repository.LargeImage);
                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
            }
            while (!Managed.VerifyPassword(Encoding.UTF8.GetBytes(password), hash));

            // The verified hash is stored, so later calls pass the hash check without prompting
            // again.
            UnlockRepository(repositorySecurity, hash);
            return true;
        }

        /// <summary>
        /// Requires allRepositories to be loaded; with includeDefault false the Guid.Empty
        /// repository is left out.
        /// </summary>
        private static RepositoryEntity[] GetRepositoriesFromCache(bool includeDefault, bool clone)
        {
            var repositories = allRepositories.Select(r => clone ? r.Clone() : r);
            if (!includeDefault)
            {
                return repositories.Where(r => r.ID != Guid.Empty).ToArray();
            }

            return repositories.ToArray();
        }

        /// <summary>
        /// A null argument means the current data source; null is returned when the master password
        /// is disabled or no entry exists yet.
        /// </summary>
        private static RepositorySecurity GetRepositorySecurity(BaseConnectionDataSource datasource)
        {
            if (datasource == null)
            {
                datasource = ConnectionManager.DataSource;
            }

            if (!datasource.MasterPasswordEnabled)
            {
                return null;
            }

            var reposiotryID = datasource.RepositoryID.ToGuid();
            return RepositorySecurities.FirstOrDefault(r => r.ID == reposiotryID);
        }

        /// <summary>
        /// Records which connection IDs move out of each folder; with moveAll set the ID is
        /// recorded under every group of the connection instead of only its main group.
        /// </summary>
        private static void RegisterGroupAndID(Dictionary<string, List<Guid>> movingByFolder, Business.Connection connection, bool moveAll = false)
        {
            if (!moveAll)
            {
                if (!movingByFolder.ContainsKey(connection.GroupMain))
                {
                    movingByFolder.Add(connection.GroupMain, new List<Guid>());
                }

                movingByFolder[connection.GroupMain].Add(connection.ID);
            }
            else
            {
                foreach (var group in connection.Groups)
                {
                    if (!movingByFolder.ContainsKey(group))
                    {
                        movingByFolder.Add(group, new List<Guid>());
                    }
                    movingByFolder[group].Add(connection.ID);
                }
            }
        }
    }
}
