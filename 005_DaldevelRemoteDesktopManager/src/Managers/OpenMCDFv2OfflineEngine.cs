/*
 * Keeps an offline copy of a data source's connections and metadata in one OpenMcdf compound file
 * with two streams. "Connections" holds the whole connection list serialized, compressed and then
 * run through a keyed transform. "Metas" holds an XML-serialized Meta whose fields are each stored
 * as transformed bytes under a per-file key, and that key is itself stored transformed with the
 * offline password. CompoundFile() opens or creates the file, reopening it when the requested
 * read-only or update mode changes and falling back to numbered file names when opening fails, and
 * it loads Meta from each file it opens. Writes run under fileLock, rewrite the whole Connections
 * stream and commit; batch mode defers that commit to DoSaveBatch or EndBatch. Property reads and
 * writes other than Repository go to a separate meta engine when OfflineManager supplies one.
 */
using OpenMcdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds connections in an in-memory dictionary keyed by connection ID and mirrors that
    /// dictionary to the compound file; the loaded flag tells whether the dictionary is taken as
    /// current, so the file is not read again.
    /// </summary>
    public class OpenMCDFv2OfflineEngine : BaseOfflineEngine
    {
        /// <summary>
        /// Mode requested from CompoundFile(); None accepts whichever handle is already open and
        /// opens read-only when no handle exists.
        /// </summary>
        private enum CompoundFileForceMode
        {
            None,
            ReadOnly,
            Write
        }

        const bool COMPRESS = true;
        /// <summary>
        /// The same mode goes to both CompressBytes and Decompress, so bytes written here can be
        /// read back by ReadFromSecuredBytes.
        /// </summary>
        const CompressionUtilsMode COMPRESSION_UTILS_MODE = CompressionUtilsMode.Default;
        const bool ENCRYPT = true;
        internal const string CONNECTIONS = "Connections";
        /// <summary>
        /// Passed to every CompoundFile constructor here; SectorRecycle lets OpenMcdf reuse freed
        /// sectors and EraseFreeSectors overwrites them, which matters because each save replaces
        /// whole streams.
        /// </summary>
        private const CFSConfiguration CFS_CONFIGURATION = CFSConfiguration.SectorRecycle | CFSConfiguration.EraseFreeSectors;
        /// <summary>
        /// Used only by CreateFile when writing a new empty file; existing files are opened in
        /// whatever version they were saved with.
        /// </summary>
        private const CFSVersion CFS_VERSION = CFSVersion.Ver_4;
        private const string METAS = "Metas";
        /// <summary>
        /// Decoded metadata of the loaded file. It is null until InitMeta reads it or CreateFile
        /// makes a fresh one, and once set InitMeta never reloads it, even after OfflineUnloaded.
        /// </summary>
        Meta meta;
        /// <summary>
        /// Second engine obtained once by InitMeta for engines that are not IsMeta; when it is
        /// non-null, property reads and writes except Repository are routed to it.
        /// </summary>
        private OpenMCDFv2OfflineEngine metaEngine;
        /// <summary>
        /// The single open handle. CompoundFile() reuses it while the file name and mode still
        /// match, and OfflineUnloaded closes it and sets it to null.
        /// </summary>
        private CompoundFile compoundFile;
        /// <summary>
        /// Path actually opened, which can differ from the derived name after a GetNextFileName
        /// fallback; once set, OfflineFileName returns it.
        /// </summary>
        private string loadedFileName;
        /// <summary>
        /// Mode of the current handle; it is never None because CompoundFile() stores a None
        /// request as ReadOnly.
        /// </summary>
        private CompoundFileForceMode loadedFileForceMode;
        /// <summary>
        /// Guards the handle, the connection dictionary and meta writes; C# lock is re-entrant, so
        /// nested calls such as SaveMeta inside AddOrUpdate can take it again on the same thread.
        /// </summary>
        private readonly object fileLock = new object();

        public OpenMCDFv2OfflineEngine(BaseConnectionDataSource dataSource)
            : base(dataSource)
        {
            // Starts empty so lookups and removals work before anything is loaded.
            this.connections = new Dictionary<Guid, Connection>();
        }

        /// <summary>
        /// True when any cached connection has an OfflineAction other than None; EnsureLoaded reads
        /// the file first when the cache is not yet marked loaded.
        /// </summary>
        public override bool HasOfflineSessionChanges
        {
            get
            {
                lock (this.fileLock)
                {
                    this.EnsureLoaded();
                    return this.connections.Values.Any(c => c.OfflineAction != OfflineAction.None);
                }
            }
        }

        public override bool HasSessions
        {
            // The flag set by SetHasSession and stored in the Metas stream; OfflineUnloaded clears
            // it in memory only.
            get { return this.meta.HasSessions; }
        }

        /// <summary>
        /// Before any file is opened, the name comes from the base name with its extension
        /// replaced, e.g. "cache.db" gives "cache.mcdf2"; a null or empty base is returned as is.
        /// After an open it is loadedFileName, so a fallback such as "cache01.mcdf2" stays in use.
        /// </summary>
        public override string OfflineFileName
        {
            get
            {
                if (string.IsNullOrEmpty(this.loadedFileName))
                {
                    var baseFilename = base.OfflineFileName;
                    if (string.IsNullOrEmpty(baseFilename))
                    {
                        return baseFilename;
                    }

                    return Path.ChangeExtension(baseFilename, ".mcdf2");
                }
                return this.loadedFileName;
            }
        }

        /// <summary>
        /// The connection string of this engine is simply the offline file path.
        /// </summary>
        internal override string ConnectionString
        {
            get
            {
                return this.OfflineFileName;
            }
        }

        private Dictionary<Guid, Connection> connections { get; set; }
        /// <summary>
        /// Per-file key read from Meta; every connection and meta transform defaults to it when no
        /// key is passed.
        /// </summary>
        private SecureString key
        {
            get { return this.meta.Key; }
        }
        /// <summary>
        /// Once true, EnsureLoaded and DoLoadConnectionsFromOfflineFile use the in-memory
        /// dictionary instead of reading the file; only OfflineUnloaded sets it back to false.
        /// </summary>
        private bool loaded { get; set; }

        /// <summary>
        /// In batch mode this only updates the dictionary, leaving the write to DoSaveBatch.
        /// Otherwise it opens the file for writing, rewrites the whole Connections stream, marks
        /// HasSessions and commits. Exceptions are logged and swallowed.
        /// </summary>
        public override void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData)
        {
            lock (this.fileLock)
            {
                try
                {
                    if (this.IsBatchMode)
                    {
                        this.AddOrUpdateConnection(connection, offlineAction, originalData, null);
                        return;
                    }

                    var compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                    var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);
                    this.AddOrUpdateConnection(connection, offlineAction, originalData, streamConnections);
                    this.SetHasSession(compoundFile);
                    compoundFile.Commit();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
                finally
                {
                    // Runs even after a failed write, so the dictionary is still treated as
                    // current and the file is not reloaded over it.
                    this.loaded = true;
                }
            }
        }

        public override void BeginBatch()
        {
            // The meta engine is put in batch mode too, so its meta writes are not committed
            // either until EndBatch.
            base.BeginBatch();
            this.metaEngine?.BeginBatch();
        }

        /// <summary>
        /// Flushes the meta engine first. When saveChanges is set, it checks for pending offline
        /// edits, then closes the file and clears the cache, copies the file to a timestamped
        /// backup only if there were edits, and deletes it.
        /// </summary>
        public override void ClearOfflineFile(bool saveChanges)
        {
            metaEngine?.ClearOfflineFile(saveChanges);
            var loadedFileName = this.loadedFileName;
            lock (this.fileLock)
            {
                if (string.IsNullOrEmpty(loadedFileName) || !File.Exists(loadedFileName))
                {
                    return;
                }

                // Has to run before OfflineUnloaded, because it reads the cached dictionary that
                // OfflineUnloaded clears.
                bool hasOfflineSessionChanges = this.ReadChangesFromOfflineFile(saveChanges);

                // Closes this engine's handle so the copy and the delete below can get at the
                // file.
                this.OfflineUnloaded();

                try
                {
                    CopyOfflineFile(hasOfflineSessionChanges, loadedFileName);

                    if (!string.IsNullOrEmpty(loadedFileName))
                    {
                        File.Delete(loadedFileName);
                    }
                }
                catch (IOException e)
                {
                    LogManager.LogDebug(e);
                    // When the copy or delete throws IOException, later opens move to the next
                    // numbered name, e.g. "cache.mcdf2" becomes "cache01.mcdf2", instead of the
                    // file that could not be removed.
                    this.loadedFileName = this.GetNextFileName(this.loadedFileName);
               }
            }
        }

        /// <summary>
        /// Asks the meta engine first for every property except Repository, which always comes from
        /// this file's meta; a null answer, or no meta engine, falls back to the local meta field.
        /// </summary>
        public override string DoGetProperty(string propertyName)
        {
            this.InitMeta();
            var metaValue = propertyName == REPOSITORY ? null : metaEngine?.DoGetProperty(propertyName);

            switch (propertyName)
            {
                case DATA_SOURCE_SETTING:
                    return metaValue ?? this.meta.DataSourceSetting;
                case PRIVATE_VAULT:
                    return metaValue ?? this.meta.PrivateVault;
                case PRIVATE_VAULT_CACHEID:
                    return metaValue ?? this.meta.PrivateVaultCacheID;
                case PRIVATE_VAULT_CACHEID_ORIGINAL:
                    return metaValue ?? this.meta.PrivateVaultCacheIDOriginal;
                case REPOSITORY:
                    return this.meta.Repository;
                case SECURITY_INFO:
                    return metaValue ?? this.meta.SecurityInfo;
                case USER_OVERRIDES:
                    return metaValue ?? this.meta.UserOverrides;
                case DATABASE_VERSION:
                    // A meta engine value is used only when it is non-empty and not "0"; "0", ""
                    // or null fall back to the local integer, e.g. 3 is returned as "3".
                    if (!string.IsNullOrEmpty(metaValue) && metaValue != "0")
                    {
                        return metaValue;
                    }
                    return this.meta.DatabaseVersion.ToString();
                case USER_OVERRIDES_HASH:
                    return metaValue ?? this.meta.UserOverridesHash;
                case USER_OVERRIDES_HASH_ORIGINAL:
                    return metaValue ?? this.meta.UserOverridesHashOriginal;
                case WEB_SERVER_INFO:
                    return metaValue ?? this.meta.WebServerInfo;
                case DATA_SOURCE_INFO:
                    return metaValue ?? this.meta.DataSourceInfo;
            }

            // Names not listed here return null.
            return null;
        }

        public override void DoInitialize(bool force = false)
        {
            DataSource.IsOfflineInitialized = true;
            this.InitMeta(); // this should initialize be calling CompoundFile which will create a new file if it doesn't exist
        }
        

        /// <summary>
        /// With a meta engine, every property except Repository is written there and the method
        /// returns; SecurityInfo continues below as well. The local field is then set and SaveMeta
        /// rewrites the Metas stream, committing unless in batch mode.
        /// </summary>
        public override void DoSetProperty(string propertyName, string value)
        {
            this.InitMeta();

            if (this.metaEngine != null && propertyName != REPOSITORY)
            {
                this.metaEngine.DoSetProperty(propertyName, value);
                // Dont break for security info, we need to update the meta in mcdf2 as well..
                if(propertyName != SECURITY_INFO)
                    return;
            }
            switch (propertyName)
            {
                case DATA_SOURCE_SETTING:
                    this.meta.DataSourceSetting = value;
                    break;
                case PRIVATE_VAULT:
                    this.meta.PrivateVault = value;
                    break;
                case PRIVATE_VAULT_CACHEID:
                    this.meta.PrivateVaultCacheID = value;
                    break;
                case PRIVATE_VAULT_CACHEID_ORIGINAL:
                    this.meta.PrivateVaultCacheIDOriginal = value;
                    break;
                case REPOSITORY:
                    this.meta.Repository = value;
                    break;
                case SECURITY_INFO:
                    this.meta.SecurityInfo = value;
                    break;
                case DATABASE_VERSION:
                    int databaseVersion;
                    // A value that does not parse is stored as 0, e.g. "12" gives 12 and "abc"
                    // gives 0.
                    this.meta.DatabaseVersion = (Int32.TryParse(value, out databaseVersion)) ? databaseVersion : 0;
                    break;
                case USER_OVERRIDES:
                	this.meta.UserOverrides = value;
                    break;
                case USER_OVERRIDES_HASH:
                    this.meta.UserOverridesHash = value;
                    break;
                case USER_OVERRIDES_HASH_ORIGINAL:
                    this.meta.UserOverridesHashOriginal = value;
                    break;
                case WEB_SERVER_INFO:
                    this.meta.WebServerInfo = value;
                    break;
                case DATA_SOURCE_INFO:
                    this.meta.DataSourceInfo = value;
                    break;
                default:
                    // An unknown name only raises a message on a development computer; SaveMeta
                    // below still runs for it.
                    if (SystemService.IsDevelopmentComputer)
                    {
                        UIService.ShowErrorMessage($"Missing case statemenet in OpenMCDFv2OfflineEngine.DoSetProperty({propertyName})");
                    }
                    break;
            }
            this.SaveMeta();
        }
        

        public override string GetDataSourceSettings()
        {
            return this.GetProperty(DATA_SOURCE_SETTING);
        }

        /// <summary>
        /// Ends batch mode on the meta engine too, so both engines leave batch mode together.
        /// </summary>
        public override void EndBatch()
        {
            base.EndBatch();
            this.metaEngine?.EndBatch();
        }

        /// <summary>
        /// Reports through the callback and does nothing when it is null. The file line uses
        /// OfflineFileName, which before the first open is the derived name. The connection count
        /// is that of the in-memory dictionary, which InitMeta does not fill, so it can read 0
        /// before a load.
        /// </summary>
        public override void PerformCacheAnalysis(Action<string> report)
        {
            if (report == null)
            {
                return;
            }

            report("File Information");
            report("===========");
            report("File: " + OfflineFileName);
            report("File size: " + FileUtils.GetDisplayFileSize(FileUtils.GetFileSize(OfflineFileName)));
            report(Environment.NewLine);

            this.InitMeta();

            report("Meta Information");
            report("===========");
            if (connections != null)
                report("Connections: " + connections.Count);
            else  
                report("Connections: " + 0);

            if (this.meta == null)
            {
                report("Cache ID: null");
                report("Expires: null");
                report("Version: 0x null");
                return;
            }

            report("Cache ID: " + this.meta.CacheID);
            report("Expires: " + this.meta.Expiration);
            // Version bytes come from meta and print as hex through ByteArrayToHexString; an unset
            // version is the 8 zero bytes that Meta.Version returns.
            report("Version: 0x" + this.meta.Version.ByteArrayToHexString());
        }
        
        /// <summary>
        /// Reverses WriteToSecuredBytes step by step: first the keyed transform is undone with the
        /// key as a plain string, then the result is decompressed. The order must mirror the write
        /// order of compress then transform. When no key is passed, the file key is used.
        /// </summary>
        public byte[] ReadFromSecuredBytes(byte[] bytes, SecureString encryptionKey = null)
        {
            bytes = ObfuscationUtils.Deobfuscate(bytes, StringUtils.FromSecureString(encryptionKey ?? this.key));
            bytes = CompressionUtils.Decompress(bytes, COMPRESSION_UTILS_MODE);
            return bytes;
        }
        /// <summary>
        /// Reads all data of the stream, decodes it, and returns it as UTF-8 text, or null when the
        /// decoded bytes are empty.
        /// </summary>
        public string ReadFromSecuredStream(CFStream stream, SecureString encryptionKey = null)
        {
            var bytes = stream.GetData();
            bytes = this.ReadFromSecuredBytes(bytes, encryptionKey ?? this.key);
            return GetStringFromBytes(bytes);
        }

        /// <summary>
        /// Always rewrites and commits the whole Connections stream, even in batch mode; loaded is
        /// set once the lock is released.
        /// </summary>
        public override void SaveConnections()
        {
            lock (this.fileLock)
            {
                var compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                // Marks HasSessions before writing the stream; this saves Metas only the first
                // time.
                this.SetHasSession(compoundFile);
                var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);
                this.SaveConnections(streamConnections);
                compoundFile.Commit();
            }

            this.loaded = true;
        }

        /// <summary>
        /// Each Password assignment on Meta rewraps the same key under the new password. The key
        /// read here is written back after the final assignment, so KeySafe ends up holding the
        /// unchanged key wrapped with DataSource.OfflinePassword, and SaveMeta then stores it.
        /// </summary>
        public override void SavePassword(string connectionString, SecureString password)
        {
            this.InitMeta();
            this.meta.Password = password;
            var oldKey = this.meta.Key;

            this.meta.Password = this.DataSource.OfflinePassword;
            this.meta.Key = oldKey;

            this.SaveMeta();
        }

        /// <summary>
        /// Text is UTF-8 encoded; null or "" becomes a zero-length array, which the byte overload
        /// returns untouched, so such a field reads back as null.
        /// </summary>
        public byte[] WriteToSecuredBytes(string value, SecureString encryptionKey = null)
        {
            // Empty string cannot be encoded, null would be a better value
            var bytes = string.IsNullOrEmpty(value) ? new byte[0] : Encoding.UTF8.GetBytes(value);
            return this.WriteToSecuredBytes(bytes, encryptionKey ?? this.key);
        }
        /// <summary>
        /// Compresses, then applies the keyed transform. Null or empty input is returned unchanged
        /// without any transform. The key is taken from the argument, then the file key, then an
        /// empty secure string.
        /// </summary>
        public byte[] WriteToSecuredBytes(byte[] bytes, SecureString encryptionKey = null)
        {
            encryptionKey = encryptionKey ?? this.key ?? StringUtils.EmptySecureString;
            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                return bytes;
            }
            
            bytes = CompressionUtils.CompressBytes(bytes, COMPRESSION_UTILS_MODE);
            bytes = ObfuscationUtils.ObfuscateInternal(bytes, StringUtils.FromSecureString(encryptionKey));
            
            return bytes;
        }

        /// <summary>
        /// Each connection passes through Copy() into the dictionary with a null stream, so nothing
        /// is written per item; one full rewrite and commit follows unless in batch mode. The
        /// stopwatch runs only for the dictionary work.
        /// </summary>
        internal override void DoAdd(List<Connection> list)
        {
            try
            {
                using (var addOrUpdateConnection = DebugStopwatchManager.Create("Offline.AddOrUpdateConnection", false, ProfilerLevel.VerySlow))
                {
                    lock (this.fileLock)
                    {
                        addOrUpdateConnection.Run();

                        list.ForEach(c =>
                        {
                            this.AddOrUpdateConnection(c.Copy(), c.OfflineAction, null, null);
                        });

                        addOrUpdateConnection.Pause();
                        if (this.IsBatchMode)
                        {
                            return;
                        }

                        var compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                        var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);
                        this.SaveConnections(streamConnections);
                        this.SetHasSession(compoundFile);
                        compoundFile.Commit();
                    }
                }
            }
            finally
            {
                // Marks the cache current even if adding or writing threw, so the file is not
                // reloaded over the in-memory list.
                this.loaded = true;
            }
        }

        /// <summary>
        /// Null when no expiration bytes are stored.
        /// </summary>
        internal override DateTime? DoGetExpiration()
        {
            this.InitMeta();
            return this.meta.Expiration;
        }

        /// <summary>
        /// Null when the ID is not cached. It returns the original XML stored with the connection,
        /// or serializes the cached connection when none was stored.
        /// </summary>
        internal override string DoGetOriginalData(Connection connection)
        {
            if (!this.connections.ContainsKey(connection.ID))
                return null;
            var conn = this.connections[connection.ID];
            if (conn == null)
                return null;
            return !string.IsNullOrEmpty(conn.OfflineOriginalData) ? conn.OfflineOriginalData : this.SerializeConnection(conn);
        }

        /// <summary>
        /// Returns the cached list once loaded. An expired cache gives an empty list and is marked
        /// loaded so the file is skipped. Otherwise it reads the Connections stream read-only,
        /// decodes it, deserializes it and replaces the dictionary. On any exception it returns an
        /// empty list and leaves loaded false, so the next call reads the file again.
        /// </summary>
        internal override IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline)
        {
            try
            {
                if (this.loaded)
                {
                    return this.connections.Values.ToList();
                }

                if(this.IsExpired)
                {
                    LogManager.LogDebug(DebugStopwatchManager.IndentMessage("Offline Expired - not loading from offline"), DebugLevel.Trace, false);
                    this.loaded = true;
                    return new Connection[] { };
                }

                var connectionInformations = new List<DatabaseConnectionInformation>();

                lock (this.fileLock)
                {
                    readFromOffline.Run();
                    var compoundFile = this.CompoundFile(CompoundFileForceMode.ReadOnly);
                    var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);

                    var connectionInformationData =
                        new DatabaseConnectionInformation
                        {
                            Data = this.ReadFromSecuredStream(streamConnections)
                        };
                    connectionInformations.Add(connectionInformationData);

                    // Meta gets loaded with connections
                    this.InitMeta(compoundFile);
                    // Copies the version and cache ID from the file into the base engine, so they
                    // match what was just read.
                    this.Version = this.meta.Version;
                    this.CacheID = this.meta.CacheID;
                    readFromOffline.Pause();
                }

                var result = (DatabaseConnectionInformation.DeserializeData(connectionInformations) ??
                             new Connection[] { }).ToList();
                // Duplicate IDs make ToDictionary throw; the catch below then returns an empty
                // list and keeps the old dictionary and the false loaded flag.
                this.connections = result.ToDictionary(t => t.ID, u => u);
                this.loaded = true;

                return result;
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return new List<Connection>();
            }
        }

        /// <summary>
        /// Opens the file for writing and rewrites the stream only when the ID was cached; in batch
        /// mode the change is written to the stream but not committed.
        /// </summary>
        internal override void DoRemove(Connection connection)
        {
            lock (this.fileLock)
            {
                var compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);
                this.RemoveConnection(connection, streamConnections);
                if (!this.IsBatchMode)
                {
                    compoundFile.Commit();
                }
            }
        }

        internal override void DoSetVersion(byte[] rollbackVersion)
        {
            this.meta.Version = rollbackVersion;
            this.SaveMeta();
        }

        /// <summary>
        /// Loads from the file only once; afterwards the in-memory dictionary is used.
        /// </summary>
        internal override void EnsureLoaded()
        {
            if (this.loaded)
            {
                return;
            }

            this.LoadConnectionsFromOfflineFile();
        }

        /// <summary>
        /// Builds one OfflineChange for each cached connection with a pending action, pairing a
        /// clone of it with its original data; any failure is logged and gives an empty list.
        /// </summary>
        internal override List<OfflineChange> GetOfflineEdits()
        {
            try
            {
                lock (this.fileLock)
                {
                    this.EnsureLoaded();
                    return
                        this.connections.Values.Where(c => c.OfflineAction != OfflineAction.None)
                            .Select(c => new OfflineChange
                            {
                                Offline = c.Clone(true,true),
                                OriginalXml = this.GetOriginalData(c),
                                OfflineEngine = this,
                            }).ToList();
                }
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return new List<OfflineChange>();
            }
        }

        /// <summary>
        /// Closes the handle, clears the cache and marks it not loaded, so the next access opens
        /// the file and reads it again. HasSessions is reset only in memory, and meta is kept, so
        /// its key stays available.
        /// </summary>
        internal override void OfflineUnloaded()
        {
            lock (this.fileLock)
            {
                this.compoundFile?.Close();
                this.compoundFile = null;

                this.connections?.Clear();
                this.loaded = false;
                this.meta.HasSessions = false;
                GC.Collect();
            }
        }

        internal override void UpdateDataSourceSettings()
        {
            this.SetSettings();
        }

        /// <summary>
        /// Does nothing until meta exists. It stamps expiration, version, cache ID and data source
        /// settings into meta, then SaveMeta writes them in one go.
        /// </summary>
        internal override void UpdateOffline(DateTime expiration)
        {
            if (this.meta == null)
            {
                return;
            }

            this.meta.Expiration = expiration;
            this.SetVersion(this.Version);
            this.meta.CacheID = this.CacheID;

            this.SetSettings();
            this.SaveMeta();
        }

        /// <summary>
        /// Copies the cache ID from meta into the base engine, reading the file first if meta is
        /// not loaded.
        /// </summary>
        protected override void DoLoadCacheID()
        {
            this.InitMeta();
            this.CacheID = this.meta.CacheID;
        }


        /// <summary>
        /// Copies the version from meta into the base engine, reading the file first if meta is not
        /// loaded.
        /// </summary>
        protected override void DoLoadVersion()
        {
            this.InitMeta();
            this.Version = this.meta.Version;
        }

        /// <summary>
        /// The single write for changes gathered in batch mode: it rewrites the whole Connections
        /// stream from the dictionary and commits.
        /// </summary>
        protected override void DoSaveBatch()
        {
            lock (this.fileLock)
            {
                var compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                var streamConnections = GetStream(CONNECTIONS, compoundFile.RootStorage);
                this.SaveConnections(streamConnections);
                this.SetHasSession(compoundFile);
                compoundFile.Commit();
            }
        }

        /// <summary>
        /// Copies the file only when there were offline edits. The timestamp goes before the
        /// extension, so "cache.mcdf2" becomes "cache.&lt;yyyy-dd-M-HH-mm-ss&gt;.mcdf2". Any
        /// failure is ignored.
        /// </summary>
        private static void CopyOfflineFile(bool hasOfflineSessionChanges, string filename)
        {
            if (!hasOfflineSessionChanges)
            {
                return;
            }

            try
            {
                var ext = Path.GetExtension(filename);
                var newFileName = Path.ChangeExtension(filename, $".{DateTime.Now:yyyy-dd-M-HH-mm-ss}{ext}");
                FileUtils.CopyFiles(filename, newFileName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the named stream, creating it when it is missing; a null storage gives null.
        /// </summary>
        private static CFStream GetStream(string name, CFStorage storage)
        {
            if (storage == null)
            {
                return null;
            }

            CFStream stream;

            if (!storage.TryGetStream(name, out stream))
            {
                return storage.AddStream(name);
            }

            return stream;

        }

        /// <summary>
        /// Null or empty bytes give null, so an empty string stored through WriteToSecuredBytes
        /// reads back as null.
        /// </summary>
        private static string GetStringFromBytes(byte[] bytes)
        {
            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                return null;
            }

            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// OfflineOriginalData is always overwritten, even with null, while the action changes only
        /// when one is given.
        /// </summary>
        private void AddOrUpdateConnection(Connection connection, OfflineAction? offlineAction, string originalData, CFStream connectionStream)
        {
            connection.OfflineOriginalData = originalData;
            if (offlineAction.HasValue)
            {
                connection.OfflineAction = offlineAction.Value;
            }

            this.SetConnection(connection, connectionStream);
        }

        /// <summary>
        /// Reuses the open handle when the name matches and the mode matches or None was asked.
        /// Otherwise it closes it and loops: IOException on open moves to the next numbered name,
        /// and any other failure deletes the file and recreates it, moving to the next name if the
        /// delete fails. E.g. asking Write while a ReadOnly handle is open reopens in Update mode,
        /// and asking ReadOnly while a Write handle is open reopens read-only.
        /// </summary>
        private CompoundFile CompoundFile(CompoundFileForceMode forceMode = CompoundFileForceMode.None)
        {
            lock (this.fileLock)
            {
                var nextFilename = this.OfflineFileName;
            
                if (this.compoundFile != null && this.loadedFileName == nextFilename && (this.loadedFileForceMode == forceMode || forceMode == CompoundFileForceMode.None))
                {
                    return this.compoundFile;
                }

                try
                {
                    if (this.compoundFile != null)
                    {
                        this.compoundFile.Close();
                        this.compoundFile = null;
                    }

                    while (true)
                    {
                        this.loadedFileName = nextFilename;
                        // A None request is stored as ReadOnly, which keeps a later None request
                        // matching this handle.
                        this.loadedFileForceMode = forceMode == CompoundFileForceMode.None
                            ? CompoundFileForceMode.ReadOnly
                            : forceMode;

                        if (!File.Exists(nextFilename))
                        {
                            // CreateFile saves an empty file and closes it, so the open below
                            // reads it back from disk.
                            this.CreateFile(nextFilename);
                        }

                        try
                        {
                            this.compoundFile = new CompoundFile(nextFilename,
                                this.loadedFileForceMode == CompoundFileForceMode.ReadOnly
                                    ? CFSUpdateMode.ReadOnly
                                    : CFSUpdateMode.Update, CFS_CONFIGURATION);
                            return this.compoundFile;
                        }
                        catch (IOException)
                        {
                            nextFilename = this.GetNextFileName(nextFilename);
                        }
                        catch
                        {
                            try
                            {
                                File.Delete(nextFilename);
                            }
                            catch (IOException)
                            {
                                nextFilename = this.GetNextFileName(nextFilename);
                                continue;
                            }

                            this.CreateFile(nextFilename);
                            break;
                        }
                    }

                    // Reached only after a delete and recreate; this open is always in Update
                    // mode.
                    this.compoundFile = new CompoundFile(nextFilename, CFSUpdateMode.Update, CFS_CONFIGURATION);
                    return this.compoundFile;
                }
                finally
                {
                    if (this.compoundFile != null)
                    {
                        // Loads meta from the newly opened file when it is not loaded yet; meta
                        // that is already loaded is kept.
                        this.InitMeta(this.compoundFile);
                    }
                }
            }
        }

        /// <summary>
        /// Saves an empty compound file at the path and closes it, leaving compoundFile null. It
        /// also creates a fresh Meta with the offline password when none is loaded.
        /// </summary>
        private void CreateFile(string fileName)
        {
            lock (this.fileLock)
            {
                this.compoundFile = new CompoundFile(CFS_VERSION, CFS_CONFIGURATION);
                this.compoundFile.Save(fileName);
                this.compoundFile.Close();
                this.compoundFile = null;
                if (this.meta == null)
                {
                    this.meta = new Meta(this, this.DataSource.OfflinePassword);
                }
            }
        }

        /// <summary>
        /// Gathers every digit in the name, increments the number and appends it with at least two
        /// digits. E.g. "cache" has none, so it becomes "cache01"; "cache01" becomes "cache02" and
        /// "cache09" becomes "cache10". Null or empty input is returned as is.
        /// </summary>
        private string GetNextFileName(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return fullPath;
            }
            var dir = FileUtils.GetDirectoryName(fullPath);
            var extension = FileUtils.GetExtension(fullPath); //  Get the extension
            var name = FileUtils.GetFileNameWithoutExtension(fullPath); // Retrieve the file name without extension
            if (string.IsNullOrEmpty(dir))
            {
                dir = string.Empty;
            }

            var digits = new string(name.Where(char.IsDigit).ToArray()); // Retrieve the digits used as version
            int version;
            if (!int.TryParse(digits, out version)) // Parse the existing version
            {
                version = 0;
            }

            name = name.Substring(0, name.Length - digits.Length); // Remove the digits used as version
            return Path.Combine(dir, string.Format("{0}{1:D2}{2}", name, version + 1, extension)); // Format the final output filename   
        }

        /// <summary>
        /// For a non-meta engine, first obtains the meta engine once and initializes it. It then
        /// loads meta from the Metas stream of the given file, or of the current one, unless meta
        /// is already loaded. A stream that cannot be deserialized is logged and replaced with a
        /// blank Meta.
        /// </summary>
        private void InitMeta(CompoundFile compoundFile = null)
        {
            if (!this.IsMeta && this.metaEngine == null)
            {
                metaEngine = OfflineManager.GetMetaOfflineEngine(this.DataSource) as OpenMCDFv2OfflineEngine;
                metaEngine?.InitMeta();
            }

            if (this.meta != null)
            {
                return;
            }

            if (compoundFile == null)
            {
                compoundFile = this.CompoundFile(CompoundFileForceMode.None);
            }

            // Checked again because CompoundFile() calls InitMeta in its finally block and may
            // already have loaded meta.
            if (this.meta != null)
            {
                return;
            }

            var streamMeta = GetStream(METAS, compoundFile.RootStorage);

            if (streamMeta == null)
                return;

            try
            {
                this.meta = SerializationManager.LoadObjectFromBytes<Meta>(streamMeta.GetData());
                // XmlSerializer uses the parameterless constructor, so the engine is attached
                // here; every Meta property getter and setter goes through it.
                this.meta.SetOfflineEngine(this);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                if (this.meta == null)
                    this.meta = new Meta(this);
            }
            // A freshly loaded Meta has no password yet, so this assignment only stores it and
            // does not rewrap the key.
            this.meta.Password = this.DataSource.OfflinePassword;
        }

        /// <summary>
        /// Returns false when changes are not to be kept, and also when checking for them throws.
        /// </summary>
        private bool ReadChangesFromOfflineFile(bool saveChanges)
        {
            if (!saveChanges)
            {
                return false;
            }

            try
            {
                return this.HasOfflineSessionChanges;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites the stream only when the ID was cached and a stream was given.
        /// </summary>
        private void RemoveConnection(Connection connection, CFStream connectionStream)
        {
            if (this.connections.Remove(connection.ID) && connectionStream != null)
            {
                this.SaveConnections(connectionStream);
            }

            return;
        }

        /// <summary>
        /// Skips the write when meta or the dictionary is null; the key comes from meta.
        /// </summary>
        private void SaveConnections(CFStream stream)
        {
            if (this.meta == null)
            {
                return;
            }
            if (this.connections == null)
            {
                return;
            }

            // Serializes the whole list every time, so the cost of each save grows with the number
            // of connections.
            var xml = this.SerializeConnection(this.connections.Values.ToList());
            var bytes = this.WriteToSecuredBytes(xml, null);
   
            stream.SetData(bytes);
        }
        
        /// <summary>
        /// Takes the write handle unless one is given. It copies the engine's Version into meta
        /// before serializing, so the stored version always follows the engine's Version, and
        /// commits unless in batch mode.
        /// </summary>
        private void SaveMeta(CompoundFile compoundFile = null)
        {
            lock (this.fileLock)
            {
                if (compoundFile == null)
                {
                    compoundFile = this.CompoundFile(CompoundFileForceMode.Write);
                }

                var streamMeta = GetStream(METAS, compoundFile.RootStorage);
                this.meta.Version = this.Version;
                var metaBytes = SerializationManager.SaveObjectToBytes(this.meta);

                streamMeta.SetData(metaBytes);

                if (!this.IsBatchMode)
                {
                    compoundFile.Commit();
                }
            }
        }

        /// <summary>
        /// Removes the old entry first so Add does not throw on an existing ID; with a stream, a
        /// cached ID makes the stream get written twice, and the second write holds the final
        /// state.
        /// </summary>
        private void SetConnection(Connection connection, CFStream connectionStream)
        {
            this.RemoveConnection(connection, connectionStream);
            this.connections.Add(connection.ID, connection);
            if (connectionStream != null)
                this.SaveConnections(connectionStream);
        }

        /// <summary>
        /// Writes meta only the first time the flag turns true, reusing the given handle.
        /// </summary>
        private void SetHasSession(CompoundFile compoundFile = null)
        {
            if (this.meta.HasSessions)
            {
                return;
            }

            this.meta.HasSessions = true;
            this.SaveMeta(compoundFile);
        }

        /// <summary>
        /// Serializes the settings in Offline mode; the finally block restores Default even when
        /// serialization throws.
        /// </summary>
        private void SetSettings()
        {
            var dataSourceSettings = this.DataSource.Engine.DataSourceSettings;
            try
            {
                dataSourceSettings.SerializationMode = SerializationMode.Offline;
                this.SetProperty(DATA_SOURCE_SETTING, SerializationManager.SaveObjectToString(dataSourceSettings));
            }
            finally
            {
                dataSourceSettings.SerializationMode = SerializationMode.Default;
            }
        }
        
        /// <summary>
        /// XML-serialized metadata. Each value lives in a "...Safe" byte array transformed with
        /// Key, and the matching XmlIgnore properties transform on every get or set, so they need
        /// offlineEngine attached. Key itself is kept in KeySafe, transformed with Password.
        /// </summary>
        [Serializable]
        public class Meta
        {
            private SecureString key;
            private OpenMCDFv2OfflineEngine offlineEngine;
            private SecureString password;

            /// <summary>
            /// Used by XmlSerializer; SetOfflineEngine must be called before any property is read.
            /// </summary>
            public Meta()
            {
            }

            public Meta(OpenMCDFv2OfflineEngine parent)
            {
                this.offlineEngine = parent;
            }

            public Meta(OpenMCDFv2OfflineEngine parent, SecureString offlinePassword)
                : this(parent)
            {
                this.Password = offlinePassword;
            }

            // Public properties are used by xml serializer, xmlignore internal members and use safe version instead

            [XmlIgnore]
            public Guid CacheID
            {
                // Guid.Empty when nothing is stored or when decoding fails, e.g. a wrong key or a
                // length other than the 16 bytes new Guid needs.
                get
                {
                    try
                    {
                        return ArrayUtils.IsNullOrEmpty(this.CacheIDSafe)
                            ? Guid.Empty
                            : new Guid(this.offlineEngine.ReadFromSecuredBytes(this.CacheIDSafe, this.Key));
                    }
                    catch (Exception)
                    {
                        return Guid.Empty;
                    }
                }
                set { this.CacheIDSafe = this.offlineEngine.WriteToSecuredBytes(value.ToByteArray(), this.Key); }
            }
            public byte[] CacheIDSafe { get; set; }

            /// <summary>
            /// Stored as a plain integer without any transform; DefaultValue(0) lets XmlSerializer
            /// leave out 0.
            /// </summary>
            [DefaultValue(0)]
            public int DatabaseVersion { get; set; }

            [XmlIgnore]
            public string DataSourceInfo
            {
                get { return OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(this.DataSourceInfoSafe, this.Key)); }
                internal set { this.DataSourceInfoSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            public byte[] DataSourceInfoSafe { get; set; }

            [XmlIgnore]
            public string DataSourceSetting
            {
                get { return OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(this.DataSourceSettingSafe, this.Key)); }
                set { this.DataSourceSettingSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            public byte[] DataSourceSettingSafe { get; set; }

            [XmlIgnore]
            public DateTime? Expiration
            {
                get
                {
                    // Null when no bytes are stored. The setter stores the 8-byte Ticks of the
                    // value, using the current UTC time when given null.
                    return ArrayUtils.IsNullOrEmpty(this.ExpirationSafe) ? (DateTime?) null : DateTime.FromBinary(BitConverter.ToInt64(this.offlineEngine.ReadFromSecuredBytes(this.ExpirationSafe, this.Key), 0));
                }
                set
                {
                    var expDate = value ?? DateTime.UtcNow;
                    var bytes =
                        BitConverter.GetBytes(
                            expDate.Ticks);
                    this.ExpirationSafe = this.offlineEngine.WriteToSecuredBytes(bytes, this.Key);
                }
            }
            public byte[] ExpirationSafe { get; set; }

            /// <summary>
            /// Plain flag, stored without any transform.
            /// </summary>
            public bool HasSessions { get; set; }

            [XmlIgnore]
            public SecureString Key
            {
                // Returns the cached key. If no KeySafe exists, it assigns null, which makes the
                // setter create and store a new key. Otherwise it decodes KeySafe with Password
                // and caches the result.
                get
                {
                    if (!StringUtils.IsNullOrEmpty(this.key))
                    {
                        return this.key;
                    }

                    if (ArrayUtils.IsNullOrEmpty(this.KeySafe))
                    {
                        this.Key = null;
                        return this.key;
                    }

                    this.key =
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(
                            this.offlineEngine.ReadFromSecuredBytes(this.KeySafe, this.Password))
                            .ToSecureString();
                    return this.key;
                }
                set
                {
                    // A null value produces a new random GUID string, so a new Meta gets its key
                    // on the first read of Key.
                    var key = ((value?.FromSecureString() ?? Guid.NewGuid().ToString()));
                    this.key = key.ToSecureString();
                    this.KeySafe = this.offlineEngine.WriteToSecuredBytes(key, this.Password);
                }
            }
            public byte[] KeySafe { get; set; }

            [XmlIgnore]
            public SecureString Password
            {
                private get
                {
                    return this.password;
                }
                // The first assignment only stores the password. Later assignments read Key under
                // the old password and store it again wrapped with the new one, so the key itself
                // never changes.
                set
                {
                    if (StringUtils.IsNullOrEmpty(this.password))
                    {
                        this.password = value;
                        return;
                    }

                    var oldKey = this.Key;
                    this.password = value;
                    this.Key = oldKey;
                }
            }

            [XmlIgnore]
            public string PrivateVault
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.PrivateVaultSafe, this.Key));
                }
                set { this.PrivateVaultSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }

            [XmlIgnore]
            public string PrivateVaultCacheID
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.PrivateVaultCacheIDSafe, this.Key));
                }
                set { this.PrivateVaultCacheIDSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }

            [XmlIgnore]
            public string PrivateVaultCacheIDOriginal
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.PrivateVaultCacheIDOriginalSafe, this.Key));
                }
                set
                {
                    this.PrivateVaultCacheIDOriginalSafe =
                        this.offlineEngine.WriteToSecuredBytes(value, this.Key);
                }
            }
            public byte[] PrivateVaultCacheIDOriginalSafe { get; set; }
            public byte[] PrivateVaultCacheIDSafe { get; set; }
            public byte[] PrivateVaultSafe { get; set; }
            [XmlIgnore]
            public string Repository
            {
                get { return OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(this.RepositorySafe, this.Key)); }
                set { this.RepositorySafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            public byte[] RepositorySafe { get; set; }

            [XmlIgnore]
            public string SecurityInfo
            {
                get { return OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(this.SecurityInfoSafe, this.Key)); }
                set { this.SecurityInfoSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            public byte[] SecurityInfoSafe { get; set; }

            [XmlIgnore]
            public string UserOverrides
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.UserOverridesSafe, this.Key));
                }
                set { this.UserOverridesSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            [XmlIgnore]
            public string UserOverridesHash
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.UserOverridesHashSafe, this.Key));
                }
                set { this.UserOverridesHashSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            [XmlIgnore]
            public string UserOverridesHashOriginal
            {
                get
                {
                    return
                        OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(
                            this.UserOverridesHashOriginalSafe, this.Key));
                }
                set
                {
                    this.UserOverridesHashOriginalSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key);
                }
            }
            public byte[] UserOverridesHashOriginalSafe { get; set; }
            public byte[] UserOverridesHashSafe { get; set; }
            public byte[] UserOverridesSafe { get; set; }

            [XmlIgnore]
            public byte[] Version
            {
                get
                {
                    // When nothing is stored it returns 8 zero bytes, not null.
                    return !ArrayUtils.IsNullOrEmpty(this.VersionSafe) ? this.offlineEngine.ReadFromSecuredBytes(this.VersionSafe, this.Key) : new byte[8];
                }
                set { this.VersionSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }       
            public byte[] VersionSafe { get; set; }

            [XmlIgnore]
            public string WebServerInfo
            {
                get { return OpenMCDFv2OfflineEngine.GetStringFromBytes(this.offlineEngine.ReadFromSecuredBytes(this.WebServerInfoSafe, this.Key)); }
                set { this.WebServerInfoSafe = this.offlineEngine.WriteToSecuredBytes(value, this.Key); }
            }
            public byte[] WebServerInfoSafe { get; set; }

            /// <summary>
            /// Keeps the first engine attached and ignores later calls.
            /// </summary>
            public void SetOfflineEngine(OpenMCDFv2OfflineEngine parent)
            {
                if (this.offlineEngine != null)
                {
                    return;
                }

                this.offlineEngine = parent;
            }

            /// <summary>
            /// XmlSerializer calls these ShouldSerialize methods, so empty fields are left out of
            /// the Metas XML.
            /// </summary>
            public bool ShouldSerializeCacheIDSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.CacheIDSafe);
            }

            public bool ShouldSerializeDataSourceSettingSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.DataSourceSettingSafe);
            }

            public bool ShouldSerializeExpirationSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.ExpirationSafe);
            }

            public bool ShouldSerializeKeySafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.KeySafe);
            }

            public bool ShouldSerializePrivateVaultCacheIDOriginalSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.PrivateVaultCacheIDOriginalSafe);
            }

            public bool ShouldSerializePrivateVaultCacheIDSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.PrivateVaultCacheIDSafe);
            }

            public bool ShouldSerializePrivateVaultSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.PrivateVaultSafe);
            }

            public bool ShouldSerializeRepositorySafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.RepositorySafe);
            }

            public bool ShouldSerializeSecurityInfoSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.SecurityInfoSafe);
            }

            public bool ShouldSerializeUserOverridesHashOriginalSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.UserOverridesHashOriginalSafe);
            }

            public bool ShouldSerializeUserOverridesHashSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.UserOverridesHashSafe);
            }

            public bool ShouldSerializeUserOverridesSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.UserOverridesSafe);
            }

            public bool ShouldSerializeVersionSafe()
            {
                return !ArrayUtils.IsNullOrEmpty(this.VersionSafe);
            }
        }
    }
}
