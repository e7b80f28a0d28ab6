using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;
using OpenMcdf;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Every public entry point takes fileLock, and the private helpers take it again. C# lock is
    /// re-entrant for the same thread, so these nested acquisitions do not deadlock.
    /// </summary>
    public class OpenMCDFOfflineEngine : BaseOfflineEngine
    {
        /// <summary>
        /// Names of storages and streams inside the compound file. Renaming one means entries
        /// written under the old name are no longer found; GetStorage and GetStream would create
        /// fresh empty ones instead.
        /// </summary>
        internal const string CACHEID = "CacheID";
        internal const string CONNECTION = "Connection";
        internal const string DELTA = "Delta";
        internal const string EXPIRATION = "Expiration";
        internal const string KEY = "Key";
        internal const string ORIGINAL = "Original";
        internal const string VERSION = "Version";

        /// <summary>
        /// Applied both when an existing file is opened and when a new one is created.
        /// </summary>
        private const CFSConfiguration CFS_CONFIGURATION = CFSConfiguration.SectorRecycle | CFSConfiguration.EraseFreeSectors;
        private const CFSVersion CFS_VERSION = CFSVersion.Ver_4;
        private const bool COMPRESS = true;
        private const CompressionUtilsMode COMPRESSION_UTILS_MODE = CompressionUtilsMode.Compress;
        private const bool ENCRYPT = true;
        private const string META = "Meta";

        /// <summary>
        /// The single open handle, shared by all members. Any call to CompoundFile() may close it
        /// and replace it with another.
        /// </summary>
        private CompoundFile compoundFile;
        private string key;
        /// <summary>
        /// Mode the cached handle was opened in. A request for None is recorded as ReadOnly.
        /// </summary>
        private CompoundFileForceMode loadedFileForceMode;
        /// <summary>
        /// Name of the file actually opened. After a lock conflict it can differ from the base
        /// name, and it survives OfflineUnloaded.
        /// </summary>
        private string loadedFileName;
        /// <summary>
        /// Set at the start of LoadMeta, so InitMeta reads version and cache ID at most once per
        /// engine.
        /// </summary>
        private bool metaLoaded;
        private readonly object fileLock = new object();

        public OpenMCDFOfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// True when Delta directly contains at least one stream. VisitEntries is called without
        /// recursion, so streams inside Delta/Original alone do not count.
        /// </summary>
        public override bool HasOfflineSessionChanges
        {
            get
            {
                lock(fileLock)
                {
                    CompoundFile file = CompoundFile();
                    CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                    bool found = false;
                    storageDelta.VisitEntries(
                        (i) =>
                        {
                            // VisitEntries cannot be stopped early, so after the first stream the
                            // remaining entries are simply skipped.
                            if (found)
                                return;
                            if (i.IsStream)
                                found = true;
                        }, false);

                    return found;
                }
            }
        }

        /// <summary>
        /// A loaded (possibly renumbered) name wins. Otherwise the base name gets the extension
        /// .mcdf, for example "cache.db" becomes "cache.mcdf". A null or empty base name is
        /// returned unchanged.
        /// </summary>
        public override string OfflineFileName
        {
            get
            {
                if (!String.IsNullOrEmpty(this.loadedFileName))
                    return this.loadedFileName;
                string fileName = base.OfflineFileName;
                if (string.IsNullOrEmpty(fileName))
                    return fileName;
                return Path.ChangeExtension(fileName, ".mcdf");
            }
        }

        internal override string ConnectionString
        {
            get
            {
                return OfflineFileName;
            }
        }

        /// <summary>
        /// The key is read lazily from Meta/Key and decrypted with the offline password. If that
        /// gives nothing, a new GUID string is generated and persisted through SetKey, which also
        /// caches it in this.key.
        /// </summary>
        private string Key
        {
            get
            {
                if (String.IsNullOrEmpty(this.key))
                    this.key = GetKey();
                if (String.IsNullOrEmpty(this.key))
                    this.SetKey(Guid.NewGuid().ToString());
                return this.key;
            }
        }

        /// <summary>
        /// Opens the file for writing, routes the connection into Connection or Delta, and commits
        /// once so the stream and any Original copy are saved together.
        /// </summary>
        public override void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData)
        {
            lock (fileLock)
            {
                CompoundFile file = CompoundFile(CompoundFileForceMode.Write);
                CFStorage storageConnection = GetStorage(CONNECTION, file.RootStorage);
                CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                AddOrUpdateConnection(connection, offlineAction, originalData, storageDelta, storageConnection);

                file.Commit();
            }
                
        }

        /// <summary>
        /// Closes the handle and deletes the last loaded file. If the delete fails with
        /// IOException, the file is left in place and loadedFileName moves to the next numbered
        /// name, so later opens create a fresh file.
        /// </summary>
        public override void ClearOfflineFile(bool saveChanges)
        {
            var filename = this.loadedFileName;
            lock (fileLock)
            {
                this.OfflineUnloaded();

                if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (IOException e)
                    {
                        LogManager.LogDebug(e);
                        //Another instance uses the db. Do nothing, just open the new one.
                        this.loadedFileName = GetNextFileName(this.loadedFileName);
                    }
                }
            }
        }

        public override string DoGetProperty(string propertyName)
        {
            return System.Text.Encoding.UTF8.GetString(GetMetaValue(propertyName));
        }

        /// <summary>
        /// Only flags the data source. The file itself is created on the first open in
        /// CompoundFile().
        /// </summary>
        public override void DoInitialize(bool force = false)
        {
            this.DataSource.IsOfflineInitialized = true;
        }

        /// <summary>
        /// A null or empty value is stored as an empty byte array. WriteToSecuredBytes passes empty
        /// input through unchanged, so it is written raw. A null file makes SetMetaValue open its
        /// own write handle.
        /// </summary>
        public void DoSetProperty(string propertyName, string value, CompoundFile file)
        {
            byte[] bytes = string.IsNullOrEmpty(value) ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(value);
            SetMetaValue(propertyName, bytes, file);
        }

        public override void DoSetProperty(string propertyName, string value)
        {
            DoSetProperty(propertyName, value, null);
        }

        public override string GetDataSourceSettings()
        {
            return GetProperty(DATA_SOURCE_SETTING);
        }

        public override void SavePassword(string connectionString, SecureString password)
        {
            this.key = GetKey(password);
            if(String.IsNullOrEmpty(this.key))
                this.key = Guid.NewGuid().ToString();
            
            this.SetKey(this.key);
        }

        /// <summary>
        /// Each connection is routed by its own OfflineAction. Because originalData is null, no
        /// Original copy is written. The whole batch is committed once at the end.
        /// </summary>
        internal override void DoAdd(List<Connection> connections)
        {
            lock (fileLock)
            {
                CompoundFile file = CompoundFile(CompoundFileForceMode.Write);

                CFStorage storageConnection = GetStorage(CONNECTION, file.RootStorage);
                CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                connections.ForEach((c) => AddOrUpdateConnection(c, c.OfflineAction, null, storageDelta, storageConnection));
 
                file.Commit();
            }

        }

        /// <summary>
        /// Expects the 8 bytes written by SetExpiration. A missing or empty value yields null.
        /// </summary>
        internal override DateTime? DoGetExpiration()
        {
            var value = this.GetMetaValue(EXPIRATION);
            if (value.IsNullOrEmpty())
                return null;
            return DateTime.FromBinary(BitConverter.ToInt64(value, 0));
        }

        /// <summary>
        /// Prefers the pre-edit copy in Delta/Original. If that is absent or empty, it falls back
        /// to the unchanged stream in Connection. Returns null when neither exists.
        /// </summary>
        internal override string DoGetOriginalData(Connection connection)
        {
            string dataOriginal = null;

            string stringId = GuidToName(connection.ID);

            lock (fileLock)
            {
                CompoundFile file = CompoundFile();

                CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                CFStream stream;
                if (GetStorage(ORIGINAL, storageDelta).TryGetStream(GuidToName(connection.ID), out stream))
                {
                    dataOriginal = this.ReadFromSecuredStream(stream);
                }

                if (!String.IsNullOrEmpty(dataOriginal))
                    return dataOriginal;

                CFStorage connectionStorage = GetStorage(CONNECTION, file.RootStorage);

                if (connectionStorage.TryGetStream(stringId, out stream))
                {
                    dataOriginal = this.ReadFromSecuredStream(stream);
                }
                return dataOriginal;
            }
        }

        /// <summary>
        /// Reads every direct stream of Connection and of Delta under one read-only handle, then
        /// refreshes version and cache ID from the same file. A connection ID sits in only one of
        /// the two storages, because AddOrUpdateConnection deletes it from the other.
        /// </summary>
        internal override IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline)
        {
            try
            {

                var serverConnections = new List<DatabaseConnectionInformation>();

                lock (fileLock)
                {
                    // The stopwatch times only the work done while holding the lock.
                    readFromOffline.Run();
                    CompoundFile file = CompoundFile(CompoundFileForceMode.ReadOnly);

                    CFStorage storageConnection = GetStorage(CONNECTION, file.RootStorage);
                    CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                    storageConnection.VisitEntries(
                        (i) =>
                        {
                            if (i.IsStream)
                            {
                                DatabaseConnectionInformation serverInformation =
                                    new DatabaseConnectionInformation();
                                serverInformation.Data = this.ReadFromSecuredStream(storageConnection.GetStream(i.Name));

                                serverConnections.Add(serverInformation);
                            }
                        }, false);

                    storageDelta.VisitEntries(
                    (i) =>
                    {
                        if (i.IsStream)
                        {
                            DatabaseConnectionInformation serverInformation = new DatabaseConnectionInformation();
                            serverInformation.Data = this.ReadFromSecuredStream(storageDelta.GetStream(i.Name));

                            serverConnections.Add(serverInformation);
                        }

                    }, false);

                    this.LoadMeta(file);
                    readFromOffline.Pause();
                }

                return DatabaseConnectionInformation.DeserializeData(serverConnections);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return new List<Connection>();
            }
        }

        /// <summary>
        /// Deletes the connection's main stream from both storages in one commit. Missing streams
        /// are ignored.
        /// </summary>
        internal override void DoRemove(Connection connection)
        {
            lock (fileLock)
            {
                CompoundFile file = CompoundFile(CompoundFileForceMode.Write);
                CFStorage storageConnection = GetStorage(CONNECTION, file.RootStorage);
                CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                string name = GuidToName(connection.ID);

                DeleteStream(storageConnection, name);
                DeleteStream(storageDelta, name);

                file.Commit();
            }
        }

        internal override void DoSetVersion(byte[] rollbackVersion)
        {
            this.SetMetaValue(VERSION, rollbackVersion);
        }

        /// <summary>
        /// Collects the direct streams of Delta. The nested Original storage is not a stream and is
        /// not visited recursively. Each connection is deep-cloned and paired with its original
        /// XML.
        /// </summary>
        internal override List<OfflineChange> GetOfflineEdits()
        {

            try
            {
                lock (fileLock)
                {
                    CompoundFile file = CompoundFile();

                    CFStorage storageDelta = GetStorage(DELTA, file.RootStorage);

                    var offlineChanges = new List<DatabaseConnectionInformation>();

                    storageDelta.VisitEntries(
                        (i) =>
                        {
                            if (i.IsStream)
                            {
                                DatabaseConnectionInformation serverInformation =
                                    new DatabaseConnectionInformation();
                                serverInformation.Data =
                                    this.ReadFromSecuredStream(storageDelta.GetStream(i.Name));

                                offlineChanges.Add(serverInformation);
                            }
                        }, false);


                    // Null results from deserialization are dropped before pairing. The
                    // GetOriginalData call runs while fileLock is still held, which is fine
                    // because the lock is re-entrant.
                    return DatabaseConnectionInformation.DeserializeData(offlineChanges)
                        .Where(c => c != null)
                        .Select(c => new OfflineChange() { Offline = c.Clone(deep: true, saveLinkedItems: true), OriginalXml = this.GetOriginalData(c), OfflineEngine = this } ).ToList();
                }
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return new List<OfflineChange>();
            }
        }

        /// <summary>
        /// Releases the handle and forgets the key. loadedFileName is kept, so OfflineFileName
        /// still points at the same file afterwards.
        /// </summary>
        internal override void OfflineUnloaded()
        {
            lock (fileLock)
            {
                if (this.compoundFile != null)
                {
                    this.compoundFile.Close();
                    this.compoundFile = null;
                }

                this.key = null;
                GC.Collect();
            }

        }

        internal override void UpdateDataSourceSettings()
        {
            this.SetSettings();
        }

        /// <summary>
        /// Each setter opens for writing and commits on its own, so these are four separate commits
        /// in this order.
        /// </summary>
        internal override void UpdateOffline(DateTime expiration)
        {
            
            this.SetExpiration(expiration);
            this.SetVersion(this.Version);
            this.SetCacheID();
            this.SetSettings();
        }

        /// <summary>
        /// Both loaders go through InitMeta, which loads version and cache ID together, and only
        /// once.
        /// </summary>
        protected override void DoLoadCacheID()
        {
            this.InitMeta();
        }

        protected override void DoLoadVersion()
        {
            this.InitMeta();
        }

        /// <summary>
        /// A null storage or a missing name is a no-op, so callers can delete without checking
        /// existence first.
        /// </summary>
        private static void DeleteStream(CFStorage storage, string name)
        {
            if (storage == null)
                return;
            CFStream s;
            if (storage.TryGetStream(name, out s))
            {
                storage.Delete(name);
            }
        }

        /// <summary>
        /// Get-or-create. A newly added storage exists only in memory until the caller commits, so
        /// on a read-only handle it is never saved.
        /// </summary>
        private static CFStorage GetStorage(string name, CFStorage storage)
        {
            CFStorage item;
            if (!storage.TryGetStorage(name, out item))
            {
                return storage.AddStorage(name);
            }

            return item;
        }

        /// <summary>
        /// Get-or-create for streams, with the same rule as GetStorage: a new empty stream is saved
        /// only by a later commit.
        /// </summary>
        private static CFStream GetStream(string name, CFStorage storage)
        {
            CFStream stream;
            if (!storage.TryGetStream(name, out stream))
            {
                return storage.AddStream(name);
            }

            return stream;
        }

        /// <summary>
        /// The 16 GUID bytes become a 24-character Base64 name, which fits the compound file's
        /// 31-character entry name limit. Every "/" is replaced with "~" so the name contains no
        /// slash.
        /// </summary>
        private static string GuidToName(Guid id)
        {
            return Convert.ToBase64String(id.ToByteArray()).Replace("/", "~");
        }

        /// <summary>
        /// OfflineAction.None marks the connection as unchanged. It then loses its Delta stream and
        /// Original copy and is written to Connection. Any other value, including null, moves it
        /// out of Connection into Delta.
        /// </summary>
        private void AddOrUpdateConnection(Connection connection, OfflineAction? offlineAction, string originalData, CFStorage storageDelta, CFStorage storageConnection)
        {
            string stringId = GuidToName(connection.ID);

            CFStream stream;

            if (offlineAction == OfflineAction.None)
            {
                DeleteStream(storageDelta, stringId);
                CFStorage originalStorage;
                if(storageDelta.TryGetStorage(ORIGINAL, out originalStorage))
                    DeleteStream(originalStorage, stringId);

                stream = GetStream(stringId, storageConnection);
            }
            else
            {
                DeleteStream(storageConnection, stringId);

                stream = GetStream(stringId, storageDelta);
            }

            string xml = SerializeConnection(connection);

            byte[] bytes = WriteToSecuredBytes(xml);

            stream.SetData(bytes);

            // The Original copy is written only when original data is supplied. Passing null or an
            // empty string keeps whatever copy is already there.
            if (!String.IsNullOrEmpty(originalData))
            {
                var originalStorage = GetStorage(ORIGINAL, storageDelta);
                var originalStream = GetStream(stringId, originalStorage);
                bytes = WriteToSecuredBytes(originalData);
                originalStream.SetData(bytes);
            }
        }

        /// <summary>
        /// Reuses the cached handle when it belongs to the current file name and either the mode
        /// matches or None was requested. For example, a ReadOnly handle is reused for None but
        /// reopened as Update for Write, and a Write handle is reopened as ReadOnly when ReadOnly
        /// is forced.
        /// </summary>
        private CompoundFile CompoundFile(CompoundFileForceMode forceMode = CompoundFileForceMode.None)
        {
            lock (fileLock)
            {
                //Re-use the file if it's the same mode or no mode is forced
                string fileName = this.OfflineFileName;
                if (this.compoundFile != null && this.loadedFileName == fileName)
                {
                    if (this.loadedFileForceMode == forceMode ||
                        forceMode == CompoundFileForceMode.None)
                        return this.compoundFile;
                }

                if (this.compoundFile != null)
                {
                    this.compoundFile.Close();
                    this.compoundFile = null;
                    // A different handle may mean a different file, so the cached key must be read
                    // again.
                    this.key = null;
                }

                // An IOException means another process holds the file, so the loop retries with
                // the next numbered name. Any other error deletes and recreates the file; if that
                // delete hits an IOException, the loop also moves on to the next name.
                while (true)
                {
                    this.loadedFileName = fileName;
                    this.loadedFileForceMode = forceMode == CompoundFileForceMode.None ?
                                              CompoundFileForceMode.ReadOnly :
                                              forceMode;

                    if (!File.Exists(fileName))
                        this.CreateFile(fileName);
                    try
                    {
                        this.compoundFile = new CompoundFile(fileName,
                                                this.loadedFileForceMode == CompoundFileForceMode.ReadOnly ?
                                                CFSUpdateMode.ReadOnly : CFSUpdateMode.Update,
                                                CFS_CONFIGURATION);

                        this.key = null;
                        return this.compoundFile;
                    }
                    catch (IOException)
                    {
                        //Another instance uses the db. Do nothing, just open the new one.
                        fileName = this.GetNextFileName(fileName);
                    }
                    catch
                    {
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (IOException) {
                            fileName = this.GetNextFileName(fileName);
                            continue;
                        }
                        this.CreateFile(fileName);
                        break;
                    }
                }
                
                // Reached only after a recreate, and always opens in Update mode whatever mode was
                // requested.
                this.compoundFile = new CompoundFile(fileName, CFSUpdateMode.Update, CFS_CONFIGURATION);

                this.key = null;
                return this.compoundFile;
            }
        }

        /// <summary>
        /// Writes an empty version 4 compound file to disk, then closes it, so the caller can
        /// reopen it in the mode it wants.
        /// </summary>
        private void CreateFile(string fileName)
        {
            lock (fileLock)
            {
                this.compoundFile = new CompoundFile(CFS_VERSION, CFS_CONFIGURATION);
                compoundFile.Save(fileName);
                compoundFile.Close();

                this.compoundFile = null;
                this.key = null;
            }
        }

        private string GetKey(SecureString password = null)
        {
            lock (fileLock)
            {
                CompoundFile file = CompoundFile();

                CFStorage meta = GetStorage(META, file.RootStorage);
                CFStream key = GetStream(KEY, meta);

                if (key == null)
                    return null;

                string offlinePassword = password == null ? this.DataSource.OfflinePassword.FromSecureString() : password.FromSecureString();

                return this.ReadFromSecuredStream(key, offlinePassword);
            }
        }

        /// <summary>
        /// Reads one Meta stream through the per-file key. With no file given, it uses whatever
        /// handle CompoundFile() currently returns.
        /// </summary>
        private byte[] GetMetaValue(string name, CompoundFile file = null)
        {
            lock (fileLock)
            {
                if (file == null)
                    file = this.CompoundFile();

                CFStorage meta = GetStorage(META, file.RootStorage);
                CFStream value = GetStream(name, meta);

                if (value == null)
                    return null;

                return this.ReadFromSecuredBytes(value.GetData());
            }
        }

        /// <summary>
        /// Adds to or increments a trailing two-digit counter. For example, "cache.mcdf" becomes
        /// "cache01.mcdf", "cache01.mcdf" becomes "cache02.mcdf", and "cache9.mcdf" becomes
        /// "cache10.mcdf".
        /// </summary>
        private string GetNextFileName(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;
            string directory = FileUtils.GetDirectoryName(fullPath);
            string extension = FileUtils.GetExtension(fullPath);
            string name = FileUtils.GetFileNameWithoutExtension(fullPath);
            if (String.IsNullOrEmpty(directory))
                directory = string.Empty;
            var number = new string(name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            int index;
            // A digit run too long for Int32, such as "c99999999999", fails to parse. Its digits
            // are still stripped, so the result becomes "c01".
            if (!Int32.TryParse(number, out index))
                index = 0;
            name = name.Substring(0, name.Length - number.Length);
            var newFileName = Path.Combine(directory, $"{name}{index+1:D2}{extension}");

            return newFileName;
        }

        private byte[] GetVersion(CompoundFile file)
        {
            lock (fileLock)
            {
                if (file == null)
                    file = this.CompoundFile();

                return this.GetMetaValue(VERSION, file);
            }
        }

        /// <summary>
        /// metaLoaded is checked before taking the lock, so after the first load no file access
        /// happens at all.
        /// </summary>
        private void InitMeta()
        {
            if (this.metaLoaded)
                return;

            lock (fileLock)
            {
                // Forcing ReadOnly reopens the file if the current handle was opened for writing.
                CompoundFile file = CompoundFile(CompoundFileForceMode.ReadOnly);
                this.LoadMeta(file);
            }
        }

        /// <summary>
        /// Reading the version goes through the Key property. If no key exists, that calls SetKey,
        /// which reopens the file for writing and closes the handle passed in. That is why the
        /// handle is fetched again before the cache ID is read.
        /// </summary>
        private void LoadMeta(CompoundFile file)
        {
            this.metaLoaded = true;

            this.Version = this.GetVersion(file);
            if (file != this.compoundFile)
                file = this.CompoundFile();

            byte[] bytes = this.GetMetaValue(CACHEID, file);

            // A missing or empty value means no cache ID and becomes Guid.Empty. Otherwise the
            // bytes must be the 16 written by SetCacheID.
            if (bytes.IsNullOrEmpty())
            {
                this.CacheID = Guid.Empty;
            }
            else
            {
                this.CacheID = new Guid(bytes);
            }
        }

        private byte[] ReadFromSecuredBytes(byte[] data, string password = null)
        {
            if (password == null)
                password = this.Key;

            data = data.Deobfuscate(password);
            data = data.Decompress(CompressionUtilsMode.Compress);

            return data;
        }

        private string ReadFromSecuredStream(CFStream stream, string password = null)
        {
            byte[] bytes = stream.GetData();

            bytes = this.ReadFromSecuredBytes(bytes, password);

            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Stores the 16 bytes of CacheID, which LoadMeta turns back into a Guid.
        /// </summary>
        private void SetCacheID()
        {
            this.SetMetaValue(CACHEID, this.CacheID.ToByteArray());
        }

        /// <summary>
        /// Stores Ticks as 8 bytes via BitConverter, in the machine's byte order.
        /// </summary>
        private void SetExpiration(DateTime expiration)
        {
            byte[] bytes = BitConverter.GetBytes(expiration.Ticks);
            this.SetMetaValue(EXPIRATION, bytes);
        }

        private void SetKey(string value)
        {
            //do not save into metadata because not writen at same time as meta;
            var password = this.DataSource.OfflinePassword.FromSecureString();

            byte[] bytes = this.WriteToSecuredBytes(value, password);

            lock (fileLock)
            {
                CompoundFile file = CompoundFile(CompoundFileForceMode.Write);
                CFStorage meta = GetStorage(META, file.RootStorage);
                GetStream(KEY, meta).SetData(bytes);
                
                file.Commit();
                this.key = value;
            }
        }

        /// <summary>
        /// Each call commits on its own. With no file given, the handle is forced into write mode
        /// first.
        /// </summary>
        private void SetMetaValue(string name, byte[] bytes, CompoundFile file = null)
        {
            lock (fileLock)
            {
                if (file == null)
                    file = this.CompoundFile(CompoundFileForceMode.Write);
                CFStorage meta = GetStorage(META, file.RootStorage);
                GetStream(name, meta).SetData(this.WriteToSecuredBytes(bytes));
                
                file.Commit();
            }
        }

        /// <summary>
        /// Settings are switched to XML only for this save. The finally block always sets them to
        /// Binary afterwards, even when saving throws.
        /// </summary>
        private void SetSettings()
        {
            var settings = this.DataSource.Engine.DataSourceSettings;

            try
            {
                settings.SerializationMode = SerializationMode.Xml;

                this.SetProperty(DATA_SOURCE_SETTING, SerializationManager.SaveObjectToString(settings));

            }
            finally
            {
                settings.SerializationMode = SerializationMode.Binary;
            }
        }

        private byte[] WriteToSecuredBytes(byte[] bytes, string password = null)
        {
            if (password == null)
                password = this.Key;

            if (bytes.IsNullOrEmpty())
                return bytes;

            bytes = bytes.CompressBytes(CompressionUtilsMode.Compress);
            bytes = bytes.ObfuscateInternal(password);

            return bytes;
        }

        /// <summary>
        /// A null or empty string becomes an empty array and is therefore stored as is.
        /// </summary>
        private byte[] WriteToSecuredBytes(string value, string password = null)
        {
            byte[] bytes = string.IsNullOrEmpty(value) ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(value);

            return this.WriteToSecuredBytes(bytes, password);
        }

        /// <summary>
        /// None means any already-open handle will do; a fresh open with None uses ReadOnly.
        /// ReadOnly and Write map to CFSUpdateMode.ReadOnly and CFSUpdateMode.Update.
        /// </summary>
        private enum CompoundFileForceMode
        {
            None,
            ReadOnly,
            Write,
        }
    }
}
