/*
 * Manages the private vault's connections for the current data source. It resolves and caches a
 * private data source per parent data source ID, loads that source's connections into the private
 * vault engine, and answers lookups over them. Refresh does the loading; getters such as
 * Connections call it lazily, and a static flag stops nested refreshes. Online refreshes also
 * migrate old-style user vault connections: each gets a new ID, and references in links, favorites
 * and overrides are rewritten through a MappingList. Raw private content goes through the offline
 * cache keyed by a cache ID, and offline saving is hooked to keep that cache current.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Business.DataSources;
    using Business.Options;
    using Kernel;
    using Daldevel.Drawing;
    using Daldevel.Utils;
    using Image = Daldevel.Drawing.Image;

    public static class PrivateConnectionManager
    {
        /// <summary>
        /// Pairs a connection's original ID with the replacement ID it gets during migration.
        /// </summary>
        public class Mapping
        {
            public Guid NewID { get; set; }
            public Guid OldID { get; set; }
        }

        /// <summary>
        /// Ordered list of old-to-new ID pairs. Duplicate pairs are allowed, and both lookups scan
        /// linearly and return the first match.
        /// </summary>
        public class MappingList : IEnumerable<Mapping>, IEnumerable
        {
            public void Add(Guid oldID, Guid newID)
            {
                _mappingList.Add(new Mapping { OldID = oldID, NewID = newID });
            }

            public IEnumerator<Mapping> GetEnumerator()
            {
                return _mappingList.GetEnumerator();
            }

            /// <summary>
            /// Returns false and Guid.Empty when no pair has this old ID. Example: after Add(A, B),
            /// TryGetNewID(A) gives B, while TryGetNewID(B) gives false.
            /// </summary>
            public bool TryGetNewID(Guid oldID, out Guid newID)
            {
                var target = this.FirstOrDefault(x => x.OldID == oldID);
                if (target == null)
                {
                    newID = Guid.Empty;
                    return false;
                }

                newID = target.NewID;
                return true;
            }

            /// <summary>
            /// Reverse of TryGetNewID: matches on the new ID and yields the first paired old ID, or
            /// Guid.Empty and false.
            /// </summary>
            public bool TryGetOldID(Guid newID, out Guid oldID)
            {
                var target = this.FirstOrDefault(x => x.NewID == newID);
                if (target == null)
                {
                    oldID = Guid.Empty;
                    return false;
                }

                oldID = target.OldID;
                return true;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _mappingList.GetEnumerator();
            }

            private readonly List<Mapping> _mappingList = new List<Mapping>();
        }

        /// <summary>
        /// The doubled backslash is a C# escape, so the value ends in a single backslash.
        /// </summary>
        public const string GroupPrefix = "(PrivateVault)\\";

        /// <summary>
        /// Private data sources keyed by the parent data source's ID. GetPrivateDataSource fills
        /// it, and ClearDataSources empties it.
        /// </summary>
        static readonly Dictionary<Guid, BaseConnectionDataSource> privateDataSources = new Dictionary<Guid, BaseConnectionDataSource>();
        /// <summary>
        /// Holds data sources whose link remapping has already run, so FixedUserVaultLinkMappings
        /// does its work at most once per data source object. Only the key is read.
        /// </summary>
        static readonly Dictionary<BaseConnectionDataSource, bool> userVaultLinkRemapDictionary = new Dictionary<BaseConnectionDataSource, bool>(); 

        /// <summary>
        /// Nested-call guard for Refresh. Connections calls Refresh, and Refresh reaches
        /// Connections again through the migration code.
        /// </summary>
        static bool loading;

        static Image repositoryImage;
        /// <summary>
        /// Placeholder returned while no user is logged in. It is not stored in privateDataSources
        /// and is re-bound on every such call.
        /// </summary>
        private static PrivateVaultXmlConnectionDataSource tempNotLoggedPrivateDataSource;
        /// <summary>
        /// Yields the chosen credential's ID as a string, or null when the browse returns no
        /// result.
        /// </summary>
        private static string BrowseCredentials(List<Connection> connectionList)
        {
            var result = ActionService.BrowseCredentials(connectionList.ToArray());
            return result != null ? result.ID.ToString() : null;
        }

        /// <summary>
        /// Hooks offline saving once per process, so private content is reloaded whenever the
        /// offline cache is saved.
        /// </summary>
        static PrivateConnectionManager()
        {
            OfflineManager.Saving += OfflineManager_Saving;
        }

        /// <summary>
        /// Returns an empty array when the private vault is unsupported. Otherwise it loads lazily,
        /// sorts unless the private data source is in a batch, and returns a copy of the engine
        /// list.
        /// </summary>
        public static Connection[] Connections
        {
            get
            {
                if (!IsSupported())
                    return new Connection[0];

                if (!IsLoaded)
                    Refresh();

                if (PrivateDataSource == null || !PrivateDataSource.IsInBatch)
                    Engine.InternalConnectionList.Sort(false);

                return Engine.InternalConnectionList.ToArray();
            }
        }

        /// <summary>
        /// Reads the cache directly, without triggering a Refresh. It adds the top-level
        /// connections plus one level of children, so grandchildren are left out.
        /// </summary>
        public static Connection[] ConnectionWithSubConnections
        {
            get
            {
                var list = new List<Connection>();

                var allPrivateConnections = Engine.ConnectionsCache;
                list.AddRange(allPrivateConnections);

                foreach (var connection in allPrivateConnections.Where(connection => connection.Children.Length != 0))
                {
                    list.AddRange(connection.Children);
                }

                return list.ToArray();
            }
        }

        public static ConnectionEngine Engine
        {
            get
            {
                return EngineCurrencyManager.PrivateVaultEngine;
            }
        }

        /// <summary>
        /// True only when a data source engine exists, its settings are present and don't disable
        /// the private vault, and the UI is in private view mode.
        /// </summary>
        public static bool IsCurrent
        {
            get
            {
                if (EngineCurrencyManager.DataSourceEngine == null)
                    return false;

                if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings == null || EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisablePrivateVault)
                    return false;

                return UIManager.ViewMode == ViewMode.Private;
            }
        }

        /// <summary>
        /// False when there is no private vault engine.
        /// </summary>
        public static bool IsLoaded => Engine?.IsLoaded ?? false;

        public static bool IsReadOnly
        {
            get
            {
                // With no private data source resolvable, everything is treated as read-only.
                if (PrivateDataSource == null)
                    return true;

                return PrivateDataSource.IsReadOnly;
            }
        }

        /// <summary>
        /// For online drive private sources, readiness depends on login: an
        /// RDMOConnectionDataSource main source decides by its own login state, otherwise the
        /// drive's login decides. Other private sources are ready as soon as ConnectionManager is.
        /// </summary>
        public static bool IsReady
        {
            get
            {
                if (PrivateDataSource == null)
                    return false;

                if (!ConnectionManager.IsReady)
                    return false;

                var srcOnlineDrive = PrivateDataSource as DaldevelOnlineDriveConnectionDataSource;
                if (srcOnlineDrive != null)
                {
                    if (ConnectionManager.DataSource is RDMOConnectionDataSource)
                        return ConnectionManager.DataSource.IsLogged;

                    return srcOnlineDrive.IsLogged;
                }

                return true;
            }
        }

        /// <summary>
        /// Re-resolved on each read; the per-ID caching happens inside GetPrivateDataSource.
        /// </summary>
        public static BaseConnectionDataSource PrivateDataSource => GetPrivateDataSource(ConnectionManager.DataSource);

        public static Image RepositoryImage
        {
            get
            {
                // Created at 16 pixels on first access, then reused.
                if (repositoryImage == null)
                    repositoryImage = BusinessManager.ImageService.GetRepositoryPrivateVaultImage(16);

                return repositoryImage;
            }
        }

        /// <summary>
        /// Each cached source is cleaned before the cache is emptied. The next GetPrivateDataSource
        /// call then creates a fresh one.
        /// </summary>
        public static void ClearDataSources()
        {
            privateDataSources.Values.ForEach(d => d.Clean());
            privateDataSources.Clear();
        }

        public static Connection[] ConnectionsNoMultiGroup()
        {
            List<Connection> connections = new List<Connection>();

            // Keeps ungrouped connections and those whose first semicolon-separated group is the
            // main group. Appending ";" to both sides forces a whole-segment match. Example: Group
            // "AB;C" with GroupMain "A" gives "AB;C;", which doesn't start with "A;", so it is
            // dropped; a plain prefix test would have kept it.
            connections.AddRange(Connections.Where(c => string.IsNullOrEmpty(c.Group) || (c.Group + ";").StartsWith(c.GroupMain + ";")));

            return connections.ToArray();
        }

        /// <summary>
        /// Each read of Connections may refresh and sort, and it copies the array. This method
        /// reads it twice.
        /// </summary>
        public static bool Exists(Guid id)
        {
            if (ArrayUtils.IsNullOrEmpty(Connections))
                return false;

            foreach (Connection connection in Connections)
            {
                if (connection.ID == id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the private vault is unsupported. Exact matches ignore case
        /// (invariant); other names match when their lower-invariant form starts with the search
        /// text. A null name becomes empty, so every connection matches at least as StartWith. The
        /// type filter applies only to top-level connections.
        /// </summary>
        public static PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = ConnectionType.None)
        {
            if (!IsSupported())
                return null;

            if (!IsLoaded)
                Refresh();

            if (name == null)
                name = string.Empty;

            var allConnections = connectionType == ConnectionType.None ? Engine.ConnectionsCache : Engine.ConnectionsCache.Where(c => c.ConnectionType == connectionType).ToArray();

            var idList = new List<ValueTuple<string, PrivateSearchStringResultType>>();

            foreach (Connection connection in allConnections)
            {
                if (connection.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    idList.Add(new ValueTuple<string, PrivateSearchStringResultType>(connection.ID.ToString(), PrivateSearchStringResultType.Exact));
                }
                else if (connection.Name.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
                {
                    idList.Add(new ValueTuple<string, PrivateSearchStringResultType>(connection.ID.ToString(), PrivateSearchStringResultType.StartWith));
                }

                // Children are searched one level deep, whether or not the parent matched and
                // whatever their connection type.
                foreach (Connection subConnection in connection.Children)
                {
                    if (subConnection.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        idList.Add(new ValueTuple<string, PrivateSearchStringResultType>(subConnection.ID.ToString(), PrivateSearchStringResultType.Exact));
                    }
                    else if (subConnection.Name.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
                    {
                        idList.Add(new ValueTuple<string, PrivateSearchStringResultType>(subConnection.ID.ToString(), PrivateSearchStringResultType.StartWith));
                    }
                }
            }

            return new PrivateSearchStringResult(idList);
        }

        /// <summary>
        /// When offline, the cached ID is used; otherwise the current data source's security layer
        /// supplies it.
        /// </summary>
        public static string GetPrivateConnectionCacheID()
        {
            if (OfflineManager.IsOffline)
                return OfflineManager.PrivateConnectionCacheID;

            return ConnectionManager.DataSource.Security.GetPrivateConnectionCacheID();
        }

        /// <summary>
        /// A cached entry is reused unless it has been disposed, in which case it is replaced. With
        /// no logged-in user, the shared temporary XML source is returned instead, and nothing is
        /// cached.
        /// </summary>
        public static BaseConnectionDataSource GetPrivateDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return null;

            if (privateDataSources.ContainsKey(dataSource.ID) && !privateDataSources[dataSource.ID].IsDisposed)
                return privateDataSources[dataSource.ID];

            if (!SecurityManager.UserInfoID.HasValue)
            {
                if (tempNotLoggedPrivateDataSource == null)
                    tempNotLoggedPrivateDataSource = new PrivateVaultXmlConnectionDataSource();
                
                // Re-bound to the given data source on every call, each time with a newly
                // generated GUID.
                tempNotLoggedPrivateDataSource.SetPrivateVaultMode(dataSource, Guid.NewGuid());
                return tempNotLoggedPrivateDataSource;
            }

            privateDataSources[dataSource.ID] = dataSource.CreatePrivateVaultDataSource();
            return privateDataSources[dataSource.ID];
        }

        /// <summary>
        /// Compares IDs against top-level cached connections only, so children never match. It does
        /// not refresh.
        /// </summary>
        public static bool IsPrivateConnection(Connection connection)
        {
            if (connection == null)
                return false;

            foreach (Connection privateConnection in Engine.ConnectionsCache)
            {
                if (privateConnection.ID == connection.ID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The order of checks matters: a source already in private vault mode counts as supported
        /// even if its settings disable the vault. Otherwise the setting can disable it, and the
        /// security layer decides last.
        /// </summary>
        public static bool IsSupported(BaseConnectionDataSource dataSource = null)
        {
            if (dataSource == null)
                dataSource = ConnectionManager.DataSource;

            if (dataSource == null)
                return false;

            if (dataSource.PrivateVaultMode)
                return true;

            if (dataSource.Engine.DataSourceSettings.DisablePrivateVault)
                return false;

            return dataSource.Security.IsPrivateVaultSupported;
        }

        /// <summary>
        /// When offline, the cached content is returned. When offline caching is disallowed for the
        /// private vault, content is fetched and nothing is cached. Otherwise, a cacheID equal to
        /// the cached one returns null (with nullIfNotChanged) or the cached content. Any other
        /// case fetches the content and stores it under the given cacheID.
        /// </summary>
        public static string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false)
        {
            if (OfflineManager.IsOffline)
            {
                return OfflineManager.PrivateConnections;
            }

            if (!OfflineManager.AllowOffline(OfflineMode.PrivateVault))
                return ConnectionManager.DataSource.Security.GetPrivateConnections();

            string currentCacheID = OfflineManager.PrivateConnectionCacheID;
            if (OfflineManager.CompareCacheID(cacheID, currentCacheID))
            {
                if (nullIfNotChanged)
                    return null;

                if (OfflineManager.PrivateConnections != null)
                    return OfflineManager.PrivateConnections;

                LogManager.LogDebug($"{nameof(PrivateConnectionManager)}.{nameof(LoadConnectionContent)}: {nameof(OfflineManager)}.{nameof(OfflineManager.PrivateConnections)} is null, fetching from DB.", DebugLevel.Warning);
            }

            string content = ConnectionManager.DataSource.Security.GetPrivateConnections();
            OfflineManager.SetPrivateConnections(content, cacheID);
            return content;
        }

        /// <summary>
        /// Maps each already-migrated connection's UserVaultMigrationID (old) to its current ID
        /// (new). It then rewrites links in the connections that change and saves only those.
        /// Returns false if this already ran for the data source, if nothing changed, or if saving
        /// fails.
        /// </summary>
        private static bool FixedUserVaultLinkMappings(BaseConnectionDataSource dataSource)
        {
            if (userVaultLinkRemapDictionary.ContainsKey(dataSource))
                return false;

            using (DebugStopwatchManager.Create(nameof(PrivateConnectionManager) + '.' + nameof(FixedUserVaultLinkMappings), true))
            {
                // Marked before the work begins, so a failure or exception still prevents a retry
                // on later refreshes.
                userVaultLinkRemapDictionary.Add(dataSource, true);
                var connections = Connections;

                var mappings = new MappingList();
                connections.Where(c => c.UserVaultMigrationID != Guid.Empty).ForEach(c =>
                 {
                     mappings.Add(c.UserVaultMigrationID, c.ID);
                 });

                connections = RemapUserVaultLinks(connections, mappings, true);

                // An empty result means no connection referenced an old ID, so nothing is saved.
                return !ArrayUtils.IsNullOrEmpty(connections) && PrivateDataSource.SaveConnections(connections);
            }
        }

        /// <summary>
        /// Login is checked on the parent when this is a private vault source. One login attempt is
        /// made when it is not logged in.
        /// </summary>
        private static bool IsLogged(BaseConnectionDataSource dataSource)
        {
            dataSource = dataSource.PrivateVaultParentDataSource ?? dataSource;

            if (dataSource.IsLogged)
                return true;

            dataSource.Login();
            return dataSource.IsLogged;
        }

        /// <summary>
        /// Reads old-style user vault connections through a temporary XML source and falls back to
        /// link fixup when there are none. Otherwise each connection is marked private, records its
        /// old ID in UserVaultMigrationID, takes the repository ID and gets a new ID. References
        /// are rewritten, then the connections are saved. Returns true only when every step
        /// completes; exceptions are logged and yield false.
        /// </summary>
        private static bool MigratePrivateVault(BaseConnectionDataSource dataSource)
        {
            if (!dataSource.IsPrivateVaultMigrationSupported)
                return false;

            if (dataSource.IsOffline)
                return false;

            var xmlDS = new PrivateVaultXmlConnectionDataSource();
            var migratedConnections = xmlDS.GetConnectionsNoCache(dataSource);
            if (ArrayUtils.IsNullOrEmpty(migratedConnections))
                return FixedUserVaultLinkMappings(dataSource);

            try
            {
                var mappings = new MappingList();
                migratedConnections.ForEach(
                    c =>
                    {
                        c.IsPrivate = true;
                        c.UserVaultMigrationID = c.ID;
                        c.RepositoryID = dataSource.RepositoryID;
                        // The lookup below finds this pair unless an earlier connection had the
                        // same old ID. Then the first pair's new ID wins, so both connections end
                        // up with the same ID.
                        mappings.Add(c.ID, Guid.NewGuid());

                        if (mappings.TryGetNewID(c.ID, out Guid newID))
                            c.ID = newID;
                    });

                Connection[] currentConnections = Connections;
                // don't migrate to multiple source
                migratedConnections = migratedConnections.Where(c => currentConnections.All(cc => cc.UserVaultMigrationID != c.UserVaultMigrationID)).ToArray();

                migratedConnections = RemapUserVaultLinks(migratedConnections, mappings);
                if (!PrivateDataSource.SaveConnections(migratedConnections))
                    return false;

                // Favorites and overrides are remapped only after a successful save. Each override
                // set is written back only when RemapOverrides reports a change.
                FavoriteManager.RemapFavorites(mappings);

                var userOverride = ConnectionOverrideManager.ConnectionUserOverrides;
                if (RemapOverrides(userOverride, mappings))
                    ConnectionOverrideManager.SetUserConnectionOverrides(userOverride);

                var localOverride = ConnectionOverrideManager.ConnectionLocalOverrides;
                if (RemapOverrides(localOverride, mappings))
                    ConnectionOverrideManager.SetLocalConnectionOverrides(localOverride);

                // The old vault is cleared last, after the migrated connections are saved and
                // remapped.
                dataSource.ClearOldStyleUserVault(SecurityManager.UserInfoID);
                // With the cached content set to null, LoadConnectionContent fetches again even
                // when the cache IDs compare equal.
                OfflineManager.SetPrivateConnections(null, Guid.NewGuid().ToString(), dataSource);
                return true;
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
            }

            return false;
        }

        /// <summary>
        /// Acts only for sources whose private vault lives on the data source itself: the resolved
        /// type is not Custom and the declared type is OnDataSource. With nullIfNotChanged, an
        /// unchanged cache ID skips the fetch.
        /// </summary>
        private static void OfflineManager_Saving(BaseConnectionDataSource dataSource)
        {
            if (dataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Custom)
                return;

            if (dataSource.PrivateVaultConnectionType != PrivateVaultConnectionType.OnDataSource)
                return;

            using (DebugStopwatchManager.Create(nameof(PrivateConnectionManager) + ".Saving", true))
            {
                if (!IsSupported())
                    return;

                if (OfflineManager.IsOffline) 
                    return;
                
                LoadConnectionContent(GetPrivateConnectionCacheID(), true);
            }
        }

        private static void RefreshXmlDataSource(PrivateVaultXmlConnectionDataSource dataSource)
        {
            // One login attempt is made. If it fails, or no connections come back, the engine list
            // keeps its previous contents.
            if (!dataSource.IsLogged)
            {
                dataSource.Login();

                if (!dataSource.IsLogged)
                    return;
            }
            
            var connections = dataSource.GetConnections();

            if (ArrayUtils.IsNullOrEmpty(connections))
                return;

            foreach (Connection connection in connections)
            {
                connection.IsPrivate = true;

                if (connection.Children == null)
                    continue;

                // Children are marked private as well, so IsPrivate holds for every loaded
                // connection.
                connection.Children.Where(c => !c.IsPrivate).ForEach(c => c.IsPrivate = true);
            }

            // Clearing first makes the engine hold exactly the newly loaded set.
            Engine.InternalConnectionList.Clear(true);
            Engine.InternalConnectionList.AddRange(connections);
        }

        /// <summary>
        /// XML sources load directly and stop there; if that throws, the generic path runs. Offline
        /// sources load from the cache. Online sources need a login, then load, store the cache ID
        /// and save offline. If migration then succeeds, they reload and save again.
        /// </summary>
        public static void Refresh(BaseConnectionDataSource dataSource = null)
        {
            // Nested calls return at once. The outer finally resets the flag.
            if (loading)
                return;

            loading = true;
            bool success = false;

            try
            {
                if (dataSource == null)
                    dataSource = PrivateDataSource;

                if (!IsSupported(dataSource) || !ConnectionManager.IsReady)
                    return;

                var migrated = false;

                try
                {
                    // The profiler log is cleared only when refreshing the engine the UI currently
                    // shows.
                    if (dataSource.Engine == EngineCurrencyManager.CurrentUIEngine)
                        LogManager.LogDebug(ProfileService.CLEAR, DebugLevel.Profiler);

                    using (DebugStopwatchManager.Create("PrivateConnectionManager.Refresh", true, ProfilerLevel.Light))
                    {
                        try
                        {
                            if (dataSource == null)
                                return;
                        
                            if (dataSource is PrivateVaultXmlConnectionDataSource xmlDataSource)
                            {
                                try
                                {
                                    RefreshXmlDataSource(xmlDataSource);
                                    success = true;
                                    return;
                                }
                                catch (Exception e)
                                {
                                    LogManager.LogDebug(e);
                                }
                            }

                            if (dataSource.IsOffline)
                            {
                                ConnectionManager.LoadConnections(dataSource);
                                success = true;
                                return;
                            }
                            
                            if (!IsLogged(dataSource))
                                return;

                            migrated = ConnectionManager.LoadConnections(dataSource);
                            success = true;

                            dataSource.ConnectionCacheID = dataSource.GetConnectionCacheID();
                            OfflineManager.Save(dataSource);

                            if (MigratePrivateVault(dataSource))
                            {
                                migrated = ConnectionManager.LoadConnections(dataSource);
                                dataSource.ConnectionCacheID = dataSource.GetConnectionCacheID();
                            
                                OfflineManager.Save(dataSource);
                            }
                        }
                        catch (Exception e)
                        {
                            // Unhandled errors are rethrown, but the finally blocks still update
                            // IsLoaded and reset loading.
                            if (!ErrorManager.HandleError(e))
                                throw;

                            LogManager.LogDebug(e);
                        }
                    }
                }
                finally
                {
                    // OR-ing means a failed refresh never clears an earlier loaded state.
                    dataSource.Engine.IsLoaded |= success;

                    // Connection images are reloaded only when the last LoadConnections call
                    // returned true.
                    if (migrated)
                    {
                        using (DebugStopwatchManager.Create(nameof(PrivateConnectionManager) + '.' + nameof(Refresh) + " - " + nameof(ImageService.LoadConnectionImages), true, ProfilerLevel.Light))
                            ImageService.LoadConnectionImages();
                    }
                }
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Only overrides whose CredentialConnectionID equals this exact string are touched. Their
        /// PersonalCredentialConnectionID is rewritten through the mappings; example: with the pair
        /// A→B, A becomes B. Returns true if any override changed.
        /// </summary>
        private static bool RemapOverrides(BaseConnectionOverride[] connectionsOverrides, MappingList mappings)
        {
            var needOverrideSave = false;

            connectionsOverrides.ForEach(o =>
             {
                 if (o.CredentialConnectionID != "245A4245-48E7-4DF5-9C4C-11861D8E1F81")
                     return;

                 if (string.IsNullOrEmpty(o.PersonalCredentialConnectionID) || !mappings.TryGetNewID(o.PersonalCredentialConnectionID.ToGuid(), out Guid newID))
                     return;

                 o.PersonalCredentialConnectionID = newID.ToString();

                 needOverrideSave = true;
             });

            return needOverrideSave;
        }

        /// <summary>
        /// Each connection is deep-cloned, serialized to text, has every old ID string replaced by
        /// its new one, and is deserialized again. With no mappings, onlyChanged gives an empty
        /// array; otherwise the input array itself is returned, not copies.
        /// </summary>
        private static Connection[] RemapUserVaultLinks(Connection[] connections, MappingList mappings, bool onlyChanged = false)
        {
            using (DebugStopwatchManager.Create(nameof(PrivateConnectionManager) + '.' + nameof(RemapUserVaultLinks), true))
            {
                if (ArrayUtils.IsNullOrEmpty(connections))
                    return new Connection[0];

                if (!mappings.Any()) //nothing to remap?
                    return onlyChanged ? new Connection[0] : connections;

                List<Connection> ret = new List<Connection>();

                foreach (var connection in connections)
                {
                    var copy = connection.Clone(true, true);
                    // Both callers use UserVaultMigrationID values as the old IDs. Blanking the
                    // field before serializing keeps the replacement from overwriting it, and it
                    // is restored from the original afterwards.
                    copy.UserVaultMigrationID = Guid.Empty; //Important, we can't have null in UserVaultMigrationID for the migration to work again (next time)

                    var raw = SerializationManager.SaveObjectToString(copy);

                    // Replacements run in list order, each on the previous result. Guid.ToString
                    // gives the lowercase hyphenated form, and Regex.Replace matches
                    // case-sensitively by default.
                    var migrated = mappings.Aggregate(raw, (xml, mapping) => Regex.Replace(xml, mapping.OldID.ToString(), mapping.NewID.ToString()));

                    if (onlyChanged && migrated == raw)
                        continue;

                    // If the text doesn't load back as a Connection, that connection is left out
                    // of the result.
                    var destination = SerializationManager.LoadObjectFromString(migrated, typeof(Connection)) as Connection;
                    if (destination != null)
                    {
                        destination.UserVaultMigrationID = connection.UserVaultMigrationID;

                        ret.Add(destination);
                    }
                }

                return ret.ToArray();
            }
        }

        /// <summary>
        /// Does nothing when unsupported. Online, the content is pushed to the data source first;
        /// the offline cache is then always updated under the current cache ID.
        /// </summary>
        public static void SaveConnectionContent(string content)
        {
            if (!IsSupported())
                return;

            if(!OfflineManager.IsOffline)
                ConnectionManager.DataSource.Security.SavePersonalConnections(content);

            OfflineManager.SetPrivateConnections(content, GetPrivateConnectionCacheID());
        }

        /// <summary>
        /// A null or empty list yields the Guid.Empty string. Each ID is looked up in the engine
        /// and added as found before the browse dialog opens.
        /// </summary>
        public static string SelectConnectionFromList(List<string> connectionIDs)
        {
            if (connectionIDs == null || connectionIDs.Count <= 0)
                return Guid.Empty.ToString();

            var connectionList = new List<Connection>();

            foreach (string cnIDs in connectionIDs)
            {
                connectionList.Add(Engine.FindConnection(cnIDs));
            }

            return BrowseCredentials(connectionList);
        }
    }
}
