/*
 * Provides the base for an offline store that keeps a data source's connections and settings.
 * Named string properties are read and written through GetProperty and SetProperty. Both skip
 * custom-offline data sources and data sources where offline reading is not allowed, call
 * Initialize, and then hand off to virtual Do* hooks. Those hooks return null or do nothing here,
 * so a subclass supplies the real storage. Several values are parsed lazily and cached; the
 * setters write the serialized text back to the store. Errors in the hooks are logged at debug
 * level and swallowed, so callers get null or a default instead of an exception.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using Business;
    using Business.DataSources;
    using Business.Entities;
    using Kernel;
    using Daldevel.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;

    public class BaseOfflineEngine : IDisposable
    {
        /// <summary>
        /// Keys passed to GetProperty and SetProperty; each string-backed property below reads and
        /// writes its value under one of these names.
        /// </summary>
        internal const string DATA_SOURCE_INFO = "DataSourceInfoEntity";
        internal const string DATA_SOURCE_SETTING = "DataSourceSetting";
        internal const string DATABASE_VERSION = "DatabaseVersion";
        internal const string PRIVATE_VAULT = "PrivateVault";
        internal const string REPOSITORY = "Repository";
        internal const string SECURITY_INFO = "SecurityInfo";
        internal const string USER_OVERRIDES = "UserOverrides";

        /// <summary>
        /// Compared against USER_OVERRIDES_HASH_ORIGINAL by HasOfflineUserSpecificSettingsChanges
        /// to detect edits to user overrides.
        /// </summary>
        internal const string USER_OVERRIDES_HASH = "UserOverridesHash";

        internal const string USER_OVERRIDES_HASH_ORIGINAL = "UserOverridesHashOriginal";

        internal const string WEB_SERVER_INFO = "WebServerInfo";

        public const string PRIVATE_VAULT_CACHEID = "PrivateVaultCacheID";

        // Keeps the original PrivateVaultCacheID at the moment of the offline file creation
        public const string PRIVATE_VAULT_CACHEID_ORIGINAL = "PrivateVaultCacheIDOriginal";
        /// <summary>
        /// Static, so one lock object serializes counter updates across every engine instance,
        /// while each instance keeps its own batchModeCount.
        /// </summary>
        private static readonly object batchLock = new object();
        /// <summary>
        /// Nesting depth of BeginBatch calls that have not yet been matched by EndBatch.
        /// </summary>
        private int batchModeCount;
        /// <summary>
        /// Null means not loaded yet; the CacheID getter tries DoLoadCacheID only while this is
        /// null.
        /// </summary>
        private Guid? cacheID;

        private string offlineHash;
		private string offlineUser { get; set; }
		private SecurityInfo securityInfoObject;

        private byte[] version;
        private DataSourceInfoEntity dataSourceInfo;
        private WebServerInfo webServerInfo;
        
        public BaseOfflineEngine(BaseConnectionDataSource dataSource)
        {
            DataSource = dataSource;
        }
        
        /// <summary>
        /// If DoLoadCacheID throws or leaves the field unset, the getter returns Guid.Empty and the
        /// field stays null, so the load is tried again on the next read.
        /// </summary>
        public Guid CacheID
        {
            get
            {
                if (!this.cacheID.HasValue)
                {
                    try
                    {
                        this.DoLoadCacheID();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                return this.cacheID ?? Guid.Empty;
            }
            set { this.cacheID = value; }
        }

        /// <summary>
        /// Stored as text; missing or non-integer text yields 0. For example "12" gives 12, while
        /// null or "abc" gives 0.
        /// </summary>
        public int DatabaseVersion
        {
            get
            {
                int result;
                if (!int.TryParse(GetProperty(DATABASE_VERSION), out result))
                {
                    return 0;
                }

                return result;
            }
            set { SetProperty(DATABASE_VERSION, value.ToString()); }
        }
        
        /// <summary>
        /// Deserialized on first read and then cached. The setter stores the serialized form and
        /// clears the cache, so the next read parses the stored text instead of returning the
        /// object that was assigned.
        /// </summary>
        public DataSourceInfoEntity DataSourceInfo
        {
            get
            {
                if (this.dataSourceInfo == null)
                {
                    this.dataSourceInfo = SerializationManager.LoadObjectFromString<DataSourceInfoEntity>(GetProperty(DATA_SOURCE_INFO));
                }
                return this.dataSourceInfo;
            }
            set
            {
                SetProperty(DATA_SOURCE_INFO, SerializationManager.SaveObjectToString(value));
                this.dataSourceInfo = null;
            }
        }
        
        /// <summary>
        /// Checks for the file on disk at OfflineFileName, so an override of OfflineFileName also
        /// changes what counts as existing.
        /// </summary>
        public virtual bool Exists => File.Exists(OfflineFileName);
        
        /// <summary>
        /// EnsureLoaded runs first so a subclass can load its data before the three change checks
        /// read it.
        /// </summary>
        public bool HasOfflineChanges
        {
            get
            {
                EnsureLoaded();
                return HasOfflineSessionChanges || HasOfflinePrivateVaultChanges || HasOfflineUserSpecificSettingsChanges;
            }
        }

		public bool HasOfflineprivateVaultChanges => !this.CompareCacheID(this.PrivateConnectionCacheIDOriginal, this.PrivateConnectionCacheID);

		/// <summary>
		/// A private-vault change means the current cache ID differs, ignoring case, from the one
		/// recorded when the offline file was created. Two null IDs count as equal (no change); one
		/// null and one set counts as a change.
		/// </summary>
		public bool HasOfflinePrivateVaultChanges => !this.CompareCacheID(this.PrivateConnectionCacheIDOriginal, this.PrivateConnectionCacheID);

		/// <summary>
		/// The base engine reports no session edits; subclasses that track connection edits
		/// override this.
		/// </summary>
		public virtual bool HasOfflineSessionChanges => false;


		/// <summary>
		/// Same rule as the vault check, applied to the user overrides hash and its original.
		/// </summary>
		public bool HasOfflineUserSpecificSettingsChanges => !this.CompareCacheID(this.UserOverridesHashOriginal, this.UserOverridesHash);

		public virtual bool HasSessions => true;
        
        public bool IsBatchMode => this.batchModeCount > 0;

        /// <summary>
        /// A missing expiration means never expired; otherwise the date is compared with local
        /// DateTime.Now.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                DateTime? expiration = GetExpiration();
                return expiration.HasValue && expiration < DateTime.Now;
            }
        }

		public bool IsMeta { get; set; }
                
        /// <summary>
        /// IsMeta is passed into the file name lookup, so changing it switches which offline file
        /// this engine targets.
        /// </summary>
        public virtual string OfflineFileName => FileService.GetOfflineFileName(DataSource, null, IsMeta);
        
        /// <summary>
        /// The setter ignores null or empty input, so a blank hash coming from SecurityInfoObject
        /// cannot wipe a value already known.
        /// </summary>
        public string OfflineHash
        {
            get { return this.offlineHash; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                this.offlineHash = value;
            }
        }
        
        public string OfflineUserName
        {
            get { return this.offlineUser; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                this.offlineUser = value;
            }
        }
        
        /// <summary>
        /// Not cached: every get and set goes through GetProperty or SetProperty and so reaches the
        /// store through the hooks.
        /// </summary>
        public string PrivateConnectionCacheID
        {
            get { return GetProperty(PRIVATE_VAULT_CACHEID); }
            internal set { SetProperty(PRIVATE_VAULT_CACHEID, value); }
        }

        public string PrivateConnectionCacheIDOriginal
        {
            get { return GetProperty(PRIVATE_VAULT_CACHEID_ORIGINAL); }
            internal set { SetProperty(PRIVATE_VAULT_CACHEID_ORIGINAL, value); }
        }

        public string PrivateConnections
        {
            get { return GetProperty(PRIVATE_VAULT); }
            set { SetProperty(PRIVATE_VAULT, value); }
        }
        
        public string Repository
        {
            get { return GetProperty(REPOSITORY); }
            set { SetProperty(REPOSITORY, value); }
        }
        
        public string SecurityInfo
        {
            get { return GetProperty(SECURITY_INFO); }
            private set { SetProperty(SECURITY_INFO, value); }
        }
        
        /// <summary>
        /// Reading this property has side effects. Once an object is available, each read refreshes
        /// its UserOverrideString from the stored overrides and copies the user entity, user name
        /// and hash onto this engine. User is always overwritten, but the name and hash only change
        /// when they are non-empty.
        /// </summary>
        public SecurityInfo SecurityInfoObject
        {
            get
            {
                if (this.securityInfoObject == null)
                {
                    // Parsed once and cached. A parse failure is logged, and on a development
                    // machine the raw text is logged too.
                    try
                    {
                        this.securityInfoObject = SerializationManager.LoadObjectFromString<SecurityInfo>(SecurityInfo);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        if (SystemService.IsDevelopmentComputer)
                        {
                            LogManager.LogDebug(SecurityInfo);
                        }
                    }
                }
                // With no parsable security info, User is cleared so it does not stay attached to
                // a stale object.
                if (this.securityInfoObject == null)
                {
                    User = null;
                    return null;
                }

                this.securityInfoObject.UserOverrideString = UserOverrides;
                User = this.securityInfoObject.OfflineUserEntity;
                OfflineUserName = this.securityInfoObject.OfflineUser;
                OfflineHash = this.securityInfoObject.OfflineHash;
                return this.securityInfoObject;
            }
            set
            {
                // Null is replaced by an empty SecurityInfo. The offline-serialization flag is set
                // before saving, and the object stays cached, unlike DataSourceInfo and
                // WebServerInfo.
                this.securityInfoObject = value ?? new SecurityInfo();
                (securityInfoObject as ICanSerializeForOffline).SerializeForOffline = true;
                SecurityInfo = SerializationManager.SaveObjectToString(this.securityInfoObject);
            }
        }

		public virtual UserEntity User { get; private set; }

		/// <summary>
		/// Most members read DataSource before doing anything else, so it must be assigned before
		/// they are used.
		/// </summary>
		internal BaseConnectionDataSource DataSource { get; set; }

		/// <summary>
		/// By default the connection string is simply the offline file path.
		/// </summary>
		internal virtual string ConnectionString => OfflineFileName;

		public string UserOverrides
        {
            get { return GetProperty(USER_OVERRIDES); }
            set { SetProperty(USER_OVERRIDES, value); }
        }

        public string UserOverridesHash
        {
            get { return GetProperty(USER_OVERRIDES_HASH); }
            internal set { SetProperty(USER_OVERRIDES_HASH, value); }
        }

        public string UserOverridesHashOriginal
        {
            get { return GetProperty(USER_OVERRIDES_HASH_ORIGINAL); }
            internal set { SetProperty(USER_OVERRIDES_HASH_ORIGINAL, value); }
        }
        
        /// <summary>
        /// A reload is tried whenever the cached bytes are null or empty. After a failed or empty
        /// load, the current cached value (possibly null) is returned.
        /// </summary>
        public byte[] Version
        {
            get
            {
                if (this.version.IsNullOrEmpty())
                {
                    try
                    {
                        DoLoadVersion();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                return this.version;
            }
            set { this.version = value; }
        }

        /// <summary>
        /// Same lazy-parse and write-then-clear-cache pattern as DataSourceInfo.
        /// </summary>
        public WebServerInfo WebServerInfo
        {
            get
            {
                if (this.webServerInfo == null)
                {
                    this.webServerInfo = SerializationManager.LoadObjectFromString<WebServerInfo>(GetProperty(WEB_SERVER_INFO));
                }
                return this.webServerInfo;
            }
            set
            {
                SetProperty(WEB_SERVER_INFO, SerializationManager.SaveObjectToString(value));
                this.webServerInfo = null;
            }
        }

        public virtual void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData)
        {
        }

        /// <summary>
        /// Each call must be paired with EndBatch; only the outermost EndBatch saves.
        /// </summary>
        public virtual void BeginBatch()
        {
            lock (batchLock)
            {
                this.batchModeCount++;
            }
        }
        
        /// <summary>
        /// Drops only the cached version and cache ID so the next reads reload them. The data
        /// source info, web server info and security info caches are left as they are.
        /// </summary>
        public void ClearEngine()
        {
            this.version = null;
            this.cacheID = null;
        }
        
        public virtual void ClearOfflineFile(bool saveChanges)
        {
        }
        
        /// <summary>
        /// Disposal only runs the OfflineUnloaded hook; the base class holds no other resources.
        /// </summary>
        public void Dispose()
        {
            OfflineUnloaded();
        }

        public virtual string DoGetProperty(string propertyName)
        {
            return null;
        }

        public virtual void DoInitialize(bool force = false)
        {
        }

        public virtual void DoSetProperty(string propertyName, string value)
        {
        }

        /// <summary>
        /// Example: Begin, Begin, End leaves the count at 1 with no save; the next End brings it to
        /// 0 and calls DoSaveBatch. An End with the count already at 0 returns without saving.
        /// </summary>
        public virtual void EndBatch()
        {
            bool saveBatch = false;
            lock (batchLock)
            {
                if (this.batchModeCount == 0)
                    return;
                this.batchModeCount--;
                // The count is clamped at zero so it never goes negative.
                if (this.batchModeCount <= 0)
                {
                    this.batchModeCount = 0;
                    saveBatch = true;
                }
            }

            if (!saveBatch)
                return;

            // Called after the lock is released, so a slow save does not hold the lock that all
            // instances share.
            DoSaveBatch();
        }

        public virtual string GetDataSourceSettings()
        {
            return null;
        }

        /// <summary>
        /// Returns null for a custom-offline data source, when offline reading is not allowed, or
        /// when the hook throws. The hook always runs after Initialize.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            if (DataSource.IsCustomOffline)
                return null;
            if (!OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
                return null;
            Initialize();
            try
            {
                return DoGetProperty(propertyName);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
            return null;
        }
        
        /// <summary>
        /// Skipped for custom-offline data sources. Without force it runs only while
        /// DataSource.IsOfflineInitialized is false; that flag is read here but not set in this
        /// class. Hook errors are logged so callers go on to their own hook call.
        /// </summary>
        public void Initialize(bool force = false)
        {
            if (DataSource.IsCustomOffline)
                return;
            if (!force && DataSource.IsOfflineInitialized)
                return;
            using (DebugStopwatchManager.Create(nameof(Initialize)))
            {
                try
                {
                    DoInitialize(force);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }
        }

        public virtual void PerformCacheAnalysis(Action<string> report)
        {
        }
        
        public virtual void ReleaseResources()
        {
        }
        
        /// <summary>
        /// Detaches the data source; members that read DataSource need it assigned again before
        /// use.
        /// </summary>
        public virtual void Reset()
        {
            DataSource = null;
        }

		/// <summary>
		/// For each change, the offline connection's action decides the step: Remove deletes the
		/// connection by ID, and Add and Modify merge it into the data source with the extra flag
		/// set to true. Each handled change is then recorded through AddOrUpdate with its original
		/// XML. Other action values are skipped.
		/// </summary>
		public void ReApplyToOffline(IEnumerable<OfflineChange> changes)
        {
            if (changes == null)
                return;

            changes.ForEach(s =>
            {
                // Taken before the try so the catch can log the connection's name, ID and action.
                // A failure on one change is logged and the loop goes on to the next.
                Connection cnn = s.Offline;
                try
                {
                    switch (cnn.OfflineAction)
                    {
                        case OfflineAction.Remove:
                            {
                                ConnectionService.RemoveConnectionByID(cnn.ID);
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;

                        case OfflineAction.Add:
                            {
                                ConnectionService.DoMergeConnections(this.DataSource, new[] { s.Offline }, true);
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;

                        case OfflineAction.Modify:
                            {
                                ConnectionService.DoMergeConnections(this.DataSource, new[] { s.Offline }, true);
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogInfo($"reapply Offline changes failed for Path\\Name \"{cnn}\" - ID \"{cnn.ID}\" - Action \"{cnn.OfflineAction}\"");
                    LogManager.LogSilentError(e);
                }
            });
        }

		public virtual void SaveConnections()
		{
		}

		public virtual void SavePassword(string connectionString, SecureString password)
		{
		}

		/// <summary>
		/// Uses the same checks as GetProperty; when they fail, or the hook throws, the write is
		/// silently dropped.
		/// </summary>
		public void SetProperty(string propertyName, string value)
        {
            if (DataSource.IsCustomOffline)
                return;
            if (!OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
                return;
            Initialize();
            try
            {
                DoSetProperty(propertyName, value);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Unlike GetProperty and SetProperty, there is no custom-offline check here, only the
        /// offline-read permission.
        /// </summary>
        internal void Add(List<Connection> connections)
        {
            if (!OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
                return;
            Initialize();
            try
            {
                DoAdd(connections);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        internal virtual void DoAdd(List<Connection> connections)
        {
        }

        internal virtual DateTime? DoGetExpiration()
        {
            return null;
        }

        internal virtual string DoGetOriginalData(Connection connection)
        {
            return null;
        }

        internal virtual IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline)
        {
            return new List<Connection>();
        }

        internal virtual void DoRemove(Connection connection)
        {
        }

        internal virtual void DoSetVersion(byte[] rollbackVersion)
        {
        }

        internal virtual void EnsureLoaded()
        {
        }

        /// <summary>
        /// Does not call Initialize; any exception from the hook results in null, which IsExpired
        /// treats as not expired.
        /// </summary>
        internal DateTime? GetExpiration()
        {
            if (OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
            {
                try
                {
                    return DoGetExpiration();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }
            return null;
        }

        internal virtual List<OfflineChange> GetOfflineEdits()
        {
            return new List<OfflineChange>();
        }

        /// <summary>
        /// Connections marked as Add have no original data, so null is returned without calling the
        /// hook.
        /// </summary>
        internal string GetOriginalData(Connection connection)
        {
            if (connection == null)
                return null;
            if (connection.OfflineAction == OfflineAction.Add)
                return null;
            if (!OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
                return null;
            try
            {
                return DoGetOriginalData(connection);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
            return null;
        }

        internal virtual void InitializeDatabase()
        {
        }

        /// <summary>
        /// Custom-offline data sources load from their own file. Otherwise the hook is timed with a
        /// "ReadFromOffline" stopwatch nested in the outer one. An exception returns null, unlike
        /// the base hook's empty list.
        /// </summary>
        internal IEnumerable<Connection> LoadConnectionsFromOfflineFile()
        {
            if (DataSource.IsCustomOffline)
                return DataSource.LoadConnectionsFromCustomOfflineFile();
            using (DebugStopwatch stopwatch = DebugStopwatchManager.Create(nameof(LoadConnectionsFromOfflineFile)))
            {
                using (DebugStopwatch readFromOffline = DebugStopwatchManager.Create("ReadFromOffline", stopwatch))
                {
                    try
                    {
                        return DoLoadConnectionsFromOfflineFile(readFromOffline);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
            }
            return null;
        }

        internal virtual void OfflineUnloaded()
        {
        }

        /// <summary>
        /// A null connection is ignored before any permission check or initialization.
        /// </summary>
        internal void Remove(Connection connection)
        {
            if (connection == null)
                return;
            if (!OfflineManager.AllowOffline(DataSource, OfflineMode.Read))
                return;
            Initialize();
            try
            {
                DoRemove(connection);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Uses the same action switch as ReApplyToOffline, except that Add and Modify merge
        /// without the extra true argument.
        /// </summary>
        internal void RollbackChanges(IEnumerable<OfflineChange> changes)
        {
            if (changes == null)
                return;

            changes.ForEach(s =>
            {
                Connection cnn = s.Offline;
                try
                {
                    switch (cnn.OfflineAction)
                    {
                        case OfflineAction.Remove:
                            {
                                ConnectionService.RemoveConnectionByID(cnn.ID);
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;

                        case OfflineAction.Add:
                            {
                                ConnectionService.DoMergeConnections(this.DataSource, new[] { s.Offline });
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;

                        case OfflineAction.Modify:
                            {
                                ConnectionService.DoMergeConnections(this.DataSource, new[] { s.Offline });
                                AddOrUpdate(s.Offline, s.Offline.OfflineAction, s.OriginalXml);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogInfo($"reapply Offline changes failed for Path\\Name \"{cnn}\" - ID \"{cnn.ID}\" - Action \"{cnn.OfflineAction}\"");
                    LogManager.LogSilentError(e);
                }
            });
        }

        /// <summary>
        /// Every connection is switched to Offline mode and left that way; the change is not
        /// restored after the array is serialized.
        /// </summary>
        internal string SerializeConnection(List<Connection> connections)
        {
            if (connections == null)
                return null;
            connections.ForEach(c =>
            {
                if (c.SerializationMode != SerializationMode.Offline)
                {
                    c.SerializationMode = SerializationMode.Offline;
                }
            });
            return SerializationManager.SaveObjectToString(connections.ToArray());
        }

        /// <summary>
        /// Only Normal mode is switched to Offline; other modes serialize as they are. The original
        /// mode is restored in finally, even if serialization throws.
        /// </summary>
        internal string SerializeConnection(Connection connection)
        {
            SerializationMode mode = connection.SerializationMode;
            try
            {
                if (connection.SerializationMode == SerializationMode.Normal)
                    connection.SerializationMode = SerializationMode.Offline;
                return SerializationManager.SaveObjectToString(connection);
            }
            finally
            {
                connection.SerializationMode = mode;
            }
        }

        /// <summary>
        /// Writes the vault content, current cache ID and original cache ID as three separate
        /// property writes, each subject to SetProperty's checks.
        /// </summary>
        internal void SetPrivateVault(string content, string cacheId, string cacheIdOriginal)
        {
            PrivateConnections = content;
            PrivateConnectionCacheID = cacheId;
            PrivateConnectionCacheIDOriginal = cacheIdOriginal;
        }

        /// <summary>
        /// Same three-part write for user overrides, their current hash and original hash.
        /// </summary>
        internal void SetUserOverrides(string userOverrides, string hash, string hashOriginal)
        {
            UserOverrides = userOverrides;
            UserOverridesHash = hash;
            UserOverridesHashOriginal = hashOriginal;
        }

        /// <summary>
        /// Updates the data source's cache version and this engine's cached Version, then lets the
        /// hook persist the bytes.
        /// </summary>
        internal void SetVersion(byte[] rollbackVersion)
        {
            DataSource.ConnectionCacheVersion = rollbackVersion;
            Version = rollbackVersion;
            DoSetVersion(rollbackVersion);
        }

        internal virtual void UpdateDataSourceSettings()
        {
        }

        internal virtual void UpdateOffline(DateTime expiration)
        {
        }

        protected virtual void DoLoadCacheID()
        {
        }

        protected virtual void DoLoadVersion()
        {
        }

        protected virtual void DoSaveBatch()
        {
        }

        /// <summary>
        /// Ordinal, case-insensitive comparison; two nulls compare equal, and null against any
        /// non-null string compares unequal.
        /// </summary>
        private bool CompareCacheID(string originalId, string currentId)
        {
            return string.Equals(originalId, currentId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
