/*
 * Keeps a data source's connections, string properties and cache metadata in a password-protected
 * SQLite file for offline use. The schema is built and migrated by running an ordered list of
 * upgrade scripts from the stored DatabaseVersion, which DoInitialize triggers once per data
 * source. Reads and writes go through private ExecuteNonQuery, ExecuteReader and ExecuteScalar
 * wrappers. These choose locked or unlocked SQLiteHelper calls from an option. On a
 * SqliteException they log, try to repair the file and retry once, then delete and recreate it.
 * Version and CacheID are loaded lazily from DatabaseInfo, and rows whose OfflineAction is Add,
 * Edit or Delete are the pending offline edits.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SqLiteOfflineEngine : BaseOfflineEngine
    {
        /// <summary>
        /// Ordered schema scripts shared by all instances and filled once by the static
        /// constructor. A script's index is the DatabaseVersion it upgrades from, so Upgrade runs
        /// entries from the stored version up to Count.
        /// </summary>
        private static readonly List<string> upgradeScripts = new List<string>();

        static SqLiteOfflineEngine()
        {
            InitializeUpgradeScript();
        }

        /// <summary>
        /// Set by LoadMeta once a DatabaseInfo row has been read, so InitMeta queries the file only
        /// until metadata is found.
        /// </summary>
        private bool metaLoaded;

        internal override string ConnectionString
        {
            // Rebuilt on every access from the current offline file name and password, so a
            // password change takes effect on the next query. Pooling is appended, which is why
            // ReleaseResources and ClearCache clear the pools to free the file.
            get
            {
                //Do not dispose, it can affect the connection string
                var connBuilder = new SqliteConnectionStringBuilder
                {
                    DataSource = OfflineFileName,
                    Password = this.DataSource.OfflinePassword.FromSecureString()
                };

                return connBuilder.ConnectionString + ";Pooling=True;Max Pool Size=20;";
            }
        }

        public SqLiteOfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource) { }

        private static void NativeCodeCrashWorkaround()
        {
        }

        private string DecryptData(string data)
        {
            return data;
        }

        private string EncryptData(Connection connection)
        {
            // Serializes a copy made by Copy(null) rather than the live object; the text is stored
            // as-is in the Data column.
            return SerializeConnection(connection.Copy(null));
        }

        public override bool HasOfflineSessionChanges
        {
            get
            {
                // A failed query here means "no pending changes". With rethrow off, ExecuteScalar
                // can also return null, and null > 0 is false.
                try
                {
                    return ExecuteScalar<long?>(ConnectionString, "select count(*) from Connections where OfflineAction in ('Add', 'Edit', 'Delete');") > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData)
        {
            // The SQL uses anonymous ? placeholders, which are bound by position, so this array's
            // order must match the statement. The ID is supplied twice because it appears once in
            // the delete and once in the insert. A null offlineAction is stored as SQL NULL.
            var parameters = new[] { new SqliteParameter { ParameterName = "@IDDelete", Value = connection.ID }, new SqliteParameter { ParameterName = "@ID", Value = connection.ID }, new SqliteParameter { ParameterName = "@Data", Value = EncryptData(connection) }, new SqliteParameter { ParameterName = "@OriginalData", Value = originalData },
                new SqliteParameter {ParameterName = "@OfflineAction", Value = (object)offlineAction?.ToString() ?? DBNull.Value } };

            // Delete-then-insert acts as an upsert on the Id primary key. Errors are swallowed
            // after the repair and recreate attempts because rethrow is false.
            ExecuteNonQuery(this.ConnectionString, "delete from Connections where Id = ?;\ninsert into Connections (Id, Data, OriginalData, OfflineAction) values (?, ?, ?, ?);", parameters, false);
        }

        public override void ClearOfflineFile(bool saveChanges)
        {
            // Empties the connections, resets the stored cache Version, and runs Vacuum so the
            // file shrinks after the delete.
            ExecuteNonQuery(this.ConnectionString, "delete from Connections;update DatabaseInfo set Version = x'0000000000000000';Vacuum;");
        }

        public override string DoGetProperty(string propertyName)
        {
            try
            {
                // Returns null when the key is absent or the query fails; ExecuteScalar returns
                // default(string) on a handled failure.
                return ExecuteScalar<string>(ConnectionString, "select [Value] from [Properties] where [Key] = ?", new[] {new SqliteParameter("@Key", propertyName)});
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }
            return null;
        }

        public override void DoInitialize(bool force = false)
        {
            // Locking on the shared DataSource makes concurrent callers initialize the same file
            // only once. The IsOfflineInitialized flag then short-circuits later calls unless
            // force is set.
            lock (DataSource)
            {
                if (!force && this.DataSource.IsOfflineInitialized)
                {
                    return;
                }

                // Only a missing file goes through InitializeDatabase, which sets OfflineVersion.
                // An existing file is upgraded from whatever OfflineVersion already holds, and -1
                // makes Upgrade read it from the file.
                if (!OfflineManager.OfflineFileExists(this))
                {
                    InitializeDatabase();
                }

                Upgrade();

                this.DataSource.IsOfflineInitialized = true;
            }
        }
        public override void DoSetProperty(string propertyName, string value)
        {
            if (this.DataSource.IsCustomOffline)
            {
                return;
            }

            if (!this.DataSource.AllowOffline(OfflineMode.Write))
            {
                return;
            }

            Initialize();

            try
            {
                // Two key parameters are needed because the key appears in both the delete and the
                // insert. A null value becomes an empty string because the Value column is NOT
                // NULL.
                var properties = new[] {new SqliteParameter("@KeyDelete", propertyName), new SqliteParameter("@Key", propertyName), new SqliteParameter("@Value", value ?? string.Empty)};

                ExecuteNonQuery(this.ConnectionString, "delete from [Properties] where [Key] = ?;\ninsert into [Properties] ([Key], [Value]) values (?, ?);", properties);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }
        }

        public override string GetDataSourceSettings()
        {
            return ExecuteScalar<string>(this.ConnectionString, "SELECT Settings FROM DatabaseInfo limit 1;");
        }

        public override void ReleaseResources()
        {
            // Closes pooled connections so the file handle is released.
            SqliteConnection.ClearAllPools();
        }

        public override void SavePassword(string connectionString, SecureString password)
        {
            SQLiteHelper.ChangePassword(connectionString, this.DataSource.OfflinePassword);
        }

        internal override void DoAdd(List<Connection> connections)
        {
            // An empty or null list returns before initialization, so no file is created for
            // nothing to write.
            if (connections == null || !connections.Any())
            {
                return;
            }

            if (!this.DataSource.AllowOffline(OfflineMode.Write))
            {
                return;
            }

            Initialize();

            // Both ID parameters start with the first connection's ID only to give them a value
            // before Prepare. Every iteration below overwrites them.
            var idParameterDelete = new SqliteParameter
            {
                ParameterName = "@IdDelete",
                Value = connections.First().ID,
            };
            var idParameter = new SqliteParameter
            {
                ParameterName = "@Id",
                Value = connections.First().ID,
            };
            var dataParameter = new SqliteParameter
            {
                ParameterName = "@Data",
                DbType = DbType.String
            };
            var offlineActionParameter = new SqliteParameter
            {
                ParameterName = "@OfflineAction",
                Value = string.Empty,
            };

            var parameters = new[] { idParameterDelete, idParameter, dataParameter, offlineActionParameter };

            using (var connection = new SqliteConnection(ConnectionString))
            {
                SqliteTransaction transaction = null;
                try
                {
                    connection.Open();

                    transaction = connection.BeginTransaction();
                    // One prepared command is reused for every connection, with only the parameter
                    // values changing per item. The whole batch runs in one transaction, so either
                    // all rows are written or the rollback discards them all.
                    var command = new SqliteCommand(connection)
                    {
                        CommandText = "delete from Connections where Id = ?;\ninsert into Connections (Id, Data, OfflineAction) values (?, ?, ?);",
                    };
                    command.Parameters.AddRange(parameters);
                    SQLiteHelper.PrepareDbCommand(command);
                    command.Prepare();

                    connections.ForEach(c =>
                    {
                        idParameter.Value = c.ID;
                        idParameterDelete.Value = c.ID;
                        dataParameter.Value = EncryptData(c);
                        // Connections whose action should not be serialized get no stored action,
                        // so they do not count as pending offline edits.
                        offlineActionParameter.Value = c.ShouldSerializeOfflineAction() ? c.OfflineAction.ToString() : null;
                        command.ExecuteNonQuery();
                    });

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction?.Rollback();
                    LogManager.LogDebug(e);
                }
            }
            NativeCodeCrashWorkaround();
        }

        internal override DateTime? DoGetExpiration()
        {
            return ExecuteScalar<DateTime?>(ConnectionString, "select Expiration from DatabaseInfo;");
        }

        internal override string DoGetOriginalData(Connection connection)
        {
            var parameter = new SqliteParameter { ParameterName = "@ID", Value = connection.ID };
            // Falls back to the current Data when no original snapshot was stored. This happens
            // for rows written by DoAdd, which never sets OriginalData.
            return ExecuteScalar<string>(ConnectionString, "select IfNull(OriginalData, Data) from Connections where ID = ?", new[] { parameter });
        }

        internal override IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                try
                {
                    readFromOffline.Run(false);

                    // Two statements in one batch. The first result set holds the visible
                    // connections, with rows marked Delete left out, and the second holds the
                    // cache metadata read by LoadMeta.
                    var dataReader = ExecuteReader(connection, "select Data from Connections where OfflineAction is null or OfflineAction <> 'Delete';select Version, CacheID from DatabaseInfo;", null);

                    List<DatabaseConnectionInformation> connections = new List<DatabaseConnectionInformation>();

                    // A null reader means the query failed and the wrappers recreated the file, so
                    // an empty list is returned.
                    if (dataReader == null)
                    {
                        return new List<Connection>();
                    }
                    while (dataReader.Read())
                    {
                        connections.Add(new DatabaseConnectionInformation
                        {
                            Data = DecryptData(dataReader.GetString(0)),
                        });
                    }

                    // Loading metadata here as a side effect saves the separate query InitMeta
                    // would otherwise run.
                    if (dataReader.NextResult())
                    {
                        LoadMeta(dataReader);
                    }

                    readFromOffline.Pause();

                    return DatabaseConnectionInformation.DeserializeData(connections);
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                    return new List<Connection>();
                }
                finally
                {
                    // When locking is enabled, ExecuteReaderReadLock leaves a read lock held for
                    // the life of the reader. It must be released here on every path, including
                    // the early return and exceptions.
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        SQLiteHelper.ReleaseReadLock();
                    }
                }
            }
        }

        internal override void DoRemove(Connection connection)
        {
            var parameter = new SqliteParameter { ParameterName = "@ID", Value = connection.ID };

            ExecuteNonQuery(this.ConnectionString, "delete from Connections where Id = ?;", new[] { parameter });
        }

        /// <summary>
        /// Keeps the data source's cache version, this engine's Version and the stored DatabaseInfo
        /// value in step.
        /// </summary>
        internal override void DoSetVersion(byte[] rollbackVersion)
        {
            DataSource.ConnectionCacheVersion = rollbackVersion;
            Version = rollbackVersion;
            var parameter = new SqliteParameter
            {
                ParameterName = "@Version",
                Value = rollbackVersion
            };

            ExecuteNonQuery(this.ConnectionString, "update DatabaseInfo set Version = ?;", new[] { parameter });
        }

        internal override List<OfflineChange> GetOfflineEdits()
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                try
                {
                    // Reads only rows with a pending action; the Id column is read but only the
                    // deserialized Data is used below.
                    var dataReader = ExecuteReader(connection, "select Id, Data from Connections where OfflineAction in ('Add', 'Edit', 'Delete');", null);
                    List<DatabaseConnectionInformation> connections = new List<DatabaseConnectionInformation>();

                    if (dataReader == null)
                    {
                        return new List<OfflineChange>();
                    }

                    while (dataReader.Read())
                    {
                        connections.Add(new DatabaseConnectionInformation
                        {
                            ConnectionID = dataReader.GetGuid(0),
                            Data = dataReader.GetString(1),
                        });
                    }

                    // Entries that fail to deserialize come back null and are dropped. Each
                    // remaining one is paired with its stored original XML for later comparison.
                    return DatabaseConnectionInformation.DeserializeData(connections).Where(c => c != null).Select(c => new OfflineChange()
                    {
                        Offline = c.Clone(true, true),
                        OriginalXml = GetOriginalData(c),
                        OfflineEngine = this
                    }).ToList();
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                    return new List<OfflineChange>();
                }
                finally
                {
                    // Releases the read lock left by ExecuteReaderReadLock, as in
                    // DoLoadConnectionsFromOfflineFile.
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        SQLiteHelper.ReleaseReadLock();
                    }
                }
            }
        }

        internal override void InitializeDatabase()
        {
            string dbFileName = this.OfflineFileName;
            string connString = this.ConnectionString;
            // A usable database needs no work, and OfflineVersion is left unchanged.
            if (SQLiteHelper.DatabaseExists(dbFileName, connString))
            {
                return;
            }

            bool dbExisted = File.Exists(dbFileName);
            if (!dbExisted)
            {
                SqliteConnection.CreateFile(dbFileName);
            }

            SQLiteHelper.SetPassword(connString);
            // Version 0 makes Upgrade run every script. When the file already existed, the stored
            // DatabaseVersion, if readable, is used instead so only newer scripts run. Read
            // failures are ignored and leave 0.
            DataSource.OfflineVersion = 0;

            try
            {
                if (dbExisted)
                {
                    int? dbVersion = ExecuteScalar<int?>(connString, "select DatabaseVersion from DatabaseInfo;");
                    if (dbVersion != null)
                    {
                        DataSource.OfflineVersion = dbVersion.Value;
                    }

                }
            }
            catch
            {
            }
        }

        internal override void UpdateDataSourceSettings()
        {
            DataSourceSettings settings = this.DataSource.Engine.DataSourceSettings;
            string settingsString;
            try
            {
                // The Database mode applies only while serializing. The finally block puts it back
                // to None even if serialization throws, so other serializations of the same
                // settings object are not affected.
                settings.SerializationMode = SerializationMode.Database;
                settingsString = SerializationManager.SaveObjectToString(settings);
            }
            finally
            {
                settings.SerializationMode = SerializationMode.None;
            }

            var settingsParam = new SqliteParameter
            {
                ParameterName = "@Settings",
                Value = settingsString,
            };

            // No WHERE clause, so the update applies to every DatabaseInfo row; the first upgrade
            // script inserts exactly one.
            ExecuteNonQuery(this.ConnectionString, "update DatabaseInfo set Settings = ?;", new[] { settingsParam });
        }

        internal override void UpdateOffline(DateTime expiration)
        {
            var parameterCacheID = new SqliteParameter
            {
                ParameterName = "@CacheID",
                Value = this.CacheID,
            };

            var parameterVersion = new SqliteParameter
            {
                ParameterName = "@Version",
                Value = this.Version,
            };

            var parameterExpiration = new SqliteParameter
            {
                ParameterName = "@Expiration",
                Value = expiration,
            };

            var parameterSettings = new SqliteParameter
            {
                ParameterName = "@Settings",
                Value = SerializationManager.SaveObjectToString(this.DataSource.Engine.DataSourceSettings)
            };

            // Parameters are positional and follow the SET order: CacheID, Version, Expiration,
            // Settings.
            ExecuteNonQuery(this.ConnectionString, "update DatabaseInfo set CacheID = ?, Version = ?, Expiration = ?, Settings = ?;", new[] { parameterCacheID, parameterVersion, parameterExpiration, parameterSettings });
        }

        protected override void DoLoadCacheID()
        {
            // Both loaders share InitMeta, which reads Version and CacheID together, so whichever
            // is asked for first loads both.
            InitMeta();
        }

        protected override void DoLoadVersion()
        {
            InitMeta();
        }

        /// <summary>
        /// When modifying this list remember the version to set for new file when its created.
        /// </summary>
        private static void InitializeUpgradeScript()
        {
            // Index 0 creates DatabaseInfo and inserts its only row; Upgrade overwrites that
            // DatabaseVersion afterwards with the script count.
            upgradeScripts.Add("CREATE TABLE IF NOT EXISTS DatabaseInfo (DatabaseVersion int, CacheID Guid, Version BLOB, PRIMARY KEY (DatabaseVersion));\nINSERT INTO DatabaseInfo (DatabaseVersion) VALUES (1);");
            upgradeScripts.Add("CREATE TABLE IF NOT EXISTS Connections (\n    Id guid NOT NULL, \n    Data TEXT NOT NULL,\n    PRIMARY KEY (ID)\n);");

            upgradeScripts.Add("ALTER TABLE DatabaseInfo add Expiration datetime;");

            upgradeScripts.Add("ALTER TABLE Connections add OfflineAction varchar NULL;");
            upgradeScripts.Add("create index IX_Connections_OfflineAction on Connections(OfflineAction);");

            // With auto_vacuum changed on an existing file, the VACUUM appended last rebuilds it
            // so the setting takes effect.
            upgradeScripts.Add("PRAGMA auto_vacuum = FULL;");

            upgradeScripts.Add("ALTER TABLE DatabaseInfo add Settings varchar NULL;");

            upgradeScripts.Add("ALTER TABLE Connections add OriginalData TEXT NULL;");

            upgradeScripts.Add("CREATE TABLE IF NOT EXISTS Properties (\n    [Key] varchar(20) NOT NULL, \n    [Value] TEXT NOT NULL,\n    PRIMARY KEY (Key)\n);");

            upgradeScripts.Add("VACUUM;");
        }

        private bool ClearCache(Action<string> report = null)
        {
            string dbFileName = OfflineFileName;
            // A missing file counts as cleared and returns true.
            if (!File.Exists(dbFileName))
            {
                OfflineManager.LogOrReport($"ClearCache - File does not exist ({dbFileName})", report);
                return true;
            }

            // Two deletion attempts. Each clears the connection pools, then forces garbage
            // collection and waits for finalizers so unreferenced connections release the file
            // before File.Delete.
            int tryNumber = 2;
            bool b = false;
            while (tryNumber > 0)
            {
                try
                {
                    SqliteConnection.ClearAllPools();
                    Thread.Sleep(100);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Thread.Sleep(100);
                    File.Delete(dbFileName);
                    OfflineManager.LogOrReport("ClearCache - Offline file has been deleted, recreating new file", report);
                    tryNumber = 0;
                    b = true;
                    // Recreates the schema at once with force set, so the flag set by an earlier
                    // DoInitialize is bypassed.
                    Initialize(true);
                }
                catch (System.IO.IOException e)
                {
                    OfflineManager.LogOrReport($"ClearCache - {dbFileName}", report);
                    OfflineManager.LogOrReport(e, report);
                    tryNumber--;
                }
                catch (Exception e)
                {
                    OfflineManager.LogOrReport($"ClearCache - {dbFileName}", report);
                    OfflineManager.LogOrReport(e, report);
                    throw;
                }
            }

            // When both attempts fail, the file is queued for deletion at next start-up, and only
            // once, since duplicates are checked.
            if (!b && !OptionManager.Options.DeleteOnStartUp.Contains(dbFileName))
            {
                OptionManager.Options.DeleteOnStartUp.Add(dbFileName);
                OptionManager.SaveOptions(false);
            }

            return b;
        }

        /// <summary>
        /// The statement is tried once; on a SqliteException the file is checked and repaired, and
        /// the statement is retried once. If the retry fails, HandleMalformedSecond deletes and
        /// recreates the file. The error is rethrown only when that also fails and rethrow is set,
        /// so even with rethrow the write can be lost silently after a successful recreate.
        /// Exceptions other than SqliteException pass straight through.
        /// </summary>
        private void ExecuteNonQuery(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false)
        {
            try
            {
                if (OptionManager.Options.EnableOfflineReadWriteLocks)
                {
                    SQLiteHelper.ExecuteNonQueryWriteLock(connectionString, sql, parameters, true);
                    return;
                }
                SQLiteHelper.ExecuteNonQuery(connectionString, sql, parameters, true);
            }
            catch (SqliteException ex)
            {
                HandleMalformedFirst(ex, sql, parameters);

                try
                {
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        SQLiteHelper.ExecuteNonQueryWriteLock(connectionString, sql, parameters, true);
                        return;
                    }
                    SQLiteHelper.ExecuteNonQuery(connectionString, sql, parameters, true);
                }
                catch (SqliteException)
                {
                    if (HandleMalformedSecond() == false)
                    {
                        if (rethrow)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        private void ExecuteNonQuery(string connectionString, string sql, bool rethrow = false)
        {
            ExecuteNonQuery(connectionString, sql, null, rethrow);
        }

        /// <summary>
        /// Same retry and recreate sequence as ExecuteNonQuery, but a failed recreate always
        /// rethrows. A successful recreate returns null, which is why callers check for a null
        /// reader.
        /// </summary>
        private SqliteDataReader ExecuteReader(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            try
            {
                if (OptionManager.Options.EnableOfflineReadWriteLocks)
                {
                    return SQLiteHelper.ExecuteReaderReadLock(connection, sql, parameters);
                }
                return SQLiteHelper.ExecuteReader(connection, sql, parameters);
            }
            catch (SqliteException ex)
            {
                HandleMalformedFirst(ex, sql, parameters);

                try
                {
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        return SQLiteHelper.ExecuteReaderReadLock(connection, sql, parameters);
                    }
                    return SQLiteHelper.ExecuteReader(connection, sql, parameters);
                }
                catch (SqliteException)
                {
                    if (HandleMalformedSecond() == false)
                    {
                        throw;
                    }
                }
            }

            return null;
        }

        private T ExecuteScalar<T>(string connectionString, string sql, bool rethrow = false)
        {
            return ExecuteScalar<T>(connectionString, sql, null, rethrow);
        }

        /// <summary>
        /// Same sequence as ExecuteNonQuery. After a swallowed failure it returns default(T), for
        /// example null for long? or 0 for int, so callers cannot tell a failure from a real
        /// default value.
        /// </summary>
        private T ExecuteScalar<T>(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false)
        {
            try
            {
                if (OptionManager.Options.EnableOfflineReadWriteLocks)
                {
                    return SQLiteHelper.ExecuteScalarReadLock<T>(connectionString, sql, parameters, true);
                }
                return SQLiteHelper.ExecuteScalar<T>(connectionString, sql, parameters, true, true);
            }
            catch (SqliteException ex)
            {
                HandleMalformedFirst(ex, sql, parameters);
                try
                {
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        return SQLiteHelper.ExecuteScalarReadLock<T>(connectionString, sql, parameters, true);
                    }
                    return SQLiteHelper.ExecuteScalar<T>(connectionString, sql, parameters, true, true);
                }
                catch (SqliteException)
                {
                    if (HandleMalformedSecond() == false)
                    {
                        if (rethrow)
                        {
                            throw;
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Calls SQLiteHelper directly instead of the Execute wrappers, so a failure during repair
        /// cannot start another repair. Each stage logs its progress in a finally block, so partial
        /// output survives an exception.
        /// </summary>
        private void FixMalformed()
        {
            string connectionString = ConnectionString;
            using (var connection = new SqliteConnection(connectionString))
            {
                StringBuilder sb = new StringBuilder();
                try
                {
                    SqliteDataReader reader = SQLiteHelper.ExecuteReader(connection, "PRAGMA integrity_check", null);
                    if (reader != null)
                    {
                        sb.Append("\nPRAGMA integrity_check");
                        bool appendLine = true;
                        while (reader.Read())
                        {
                            var result = reader.GetString(0);
                            if (appendLine)
                            {
                                appendLine = false;
                                // Only the first row is examined. "ok" means no corruption, so
                                // scanning stops; any other first row starts a separator block,
                                // and that row and all later rows are appended.
                                if (result == "ok")
                                {
                                    sb.AppendLine("...done");
                                    break;
                                }
                                sb.AppendLine("\n======================");
                            }

                            sb.AppendLine(reader.GetString(0));
                        }

                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex, true);
                }
                finally
                {
                    LogManager.LogInfo(sb.ToString());
                }

                sb.Clear();
                try
                {
                    // The steps run in order and the first failure skips the rest. The log then
                    // shows which step did not reach "done".
                    sb.Append("Reindex DatabaseInfo...");
                    SQLiteHelper.ExecuteNonQuery(connectionString, "REINDEX DatabaseInfo;", false);
                    sb.AppendLine("done");
                    sb.Append("Reindex Properties...");
                    SQLiteHelper.ExecuteNonQuery(connectionString, "REINDEX Properties;", false);
                    sb.AppendLine("done");
                    sb.Append("Reindex Connections...");
                    SQLiteHelper.ExecuteNonQuery(connectionString, "REINDEX Connections;", false);
                    sb.AppendLine("done");
                    sb.Append("Vacuum...");
                    SQLiteHelper.ExecuteNonQuery(connectionString, "VACUUM;", false);
                    sb.AppendLine("done");
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex, true);
                }
                finally
                {
                    LogManager.LogInfo(sb.ToString());
                }
            }
        }

        private void HandleMalformedFirst(SqliteException ex, string sql, SqliteParameter[] parameters)
        {
            LogMalformed(ex, sql, parameters);
            FixMalformed();
        }

        private bool HandleMalformedSecond()
        {
            string fileName = this.OfflineFileName;
            LogManager.LogInfo($"Offline file - Database disk image is malformed, trying to delete the file: {fileName}");
            // Returns true when the file was deleted and recreated, which the Execute wrappers
            // treat as handled.
            return ClearCache();
        }

        private void InitMeta()
        {
            if (metaLoaded)
            {
                return;
            }

            // Ensures the schema exists before DatabaseInfo is read.
            DoInitialize();

            using (var connection = new SqliteConnection(ConnectionString))
            {
                try
                {
                    // A null reader means the file was just recreated. metaLoaded stays false, so
                    // the next call queries again.
                    var dataReader = ExecuteReader(connection, "select Version, CacheID from DatabaseInfo;", null);

                    if (dataReader == null)
                    {
                        return;
                    }

                    LoadMeta(dataReader);
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                }
                finally
                {
                    if (OptionManager.Options.EnableOfflineReadWriteLocks)
                    {
                        SQLiteHelper.ReleaseReadLock();
                    }
                }
            }
        }

        private void LoadMeta(SqliteDataReader dataReader)
        {
            // Each row overwrites the previous values, so the last row wins. With no rows,
            // metaLoaded stays false and the properties keep their values.
            while (dataReader.Read())
            {
                object val = dataReader.GetValue(0);
                // A missing or non-blob Version is treated as no version.
                if (val == null || val == DBNull.Value || val is byte[] == false)
                {
                    val = null;
                }

                this.Version = (byte[])val;
                if (dataReader.IsDBNull(1))
                {
                    // A NULL CacheID maps to Guid.Empty.
                    this.CacheID = Guid.Empty;
                }
                else
                {
                    this.CacheID = dataReader.GetGuid(1);
                }

                metaLoaded = true;
            }
        }

        private void LogMalformed(SqliteException ex, string sql, SqliteParameter[] parameters)
        {
            LogManager.LogSilentError(ex, true);

            string parametersValues = null;
            try
            {
                // Values of parameters whose names contain "username" or "password" are masked
                // unless the value is "true" or "false". Values of up to 8 characters become eight
                // asterisks, and longer ones keep their first three characters; for example
                // "secret123" logs as "sec******".
                parametersValues = parameters.IsNullOrEmpty() ? string.Empty : Environment.NewLine + "Parameters (key=value):" + Environment.NewLine +
                                                                               parameters.Select(p => new
                                                                               {
                                                                                   p.ParameterName,
                                                                                   Value = p.Value.ToString(),
                                                                                   IsSecure = (p.ParameterName.ToLower().Contains("username")|| p.ParameterName.ToLower().Contains("password")) && p.Value.ToString().ToLower() != "false" && p.Value.ToString().ToLower() != "true"
                                                                               }).Select(p => new
                                                                               {
                                                                                   p.ParameterName,
                                                                                   Value = p.IsSecure ? p.Value.Length <= 8 ? "********" : p.Value.Substring(0, 3) + new string('*', p.Value.Length - 3) : p.Value
                                                                               }).Select(p => $"    {p.ParameterName}={p.Value}").Aggregate((p, n) => p + Environment.NewLine + n);
            }
            catch { }
            // If formatting throws, for example on a null parameter value, parametersValues stays
            // null and only the SQL text is logged.
            LogManager.LogInfo(sql + parametersValues);
        }

        private void Upgrade()
        {
            int currentDbVersion = this.DataSource.OfflineVersion;
            string connString = ConnectionString;

            if (currentDbVersion == -1)
            {
                // -1 asks for the stored version. With rethrow set, a failure stops initialization
                // unless the file is recreated, in which case 0 is returned and every script runs.
                currentDbVersion = ExecuteScalar<int>(connString, "select DatabaseVersion from DatabaseInfo;", true);
            }

            // For example, a stored version of 7 runs indexes 7, 8 and 9: the OriginalData column,
            // the Properties table and VACUUM. Each script rethrows on unrecovered failure, so
            // later scripts never run on a broken schema.
            for (int i = currentDbVersion; i < upgradeScripts.Count; i++)
            {
                ExecuteNonQuery(connString, upgradeScripts[i], true);
            }

            DataSource.OfflineVersion = upgradeScripts.Count;

            // DatabaseVersion is written only when scripts ran. A new file goes from the 1
            // inserted by the first script to the full count, 10.
            if (currentDbVersion != upgradeScripts.Count)
            {
                ExecuteNonQuery(connString, $"update DatabaseInfo set DatabaseVersion = {upgradeScripts.Count};", true);
            }
        }
    }
}
