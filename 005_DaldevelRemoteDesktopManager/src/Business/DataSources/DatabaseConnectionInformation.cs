/*
 * Holds the raw encrypted value of one stored connection, together with its decrypted XML, its ID
 * and its counters, and turns batches of these into Connection objects. DecryptAndDeserializeData
 * first decrypts each item's Value into Data, in parallel unless multi-threaded loading is
 * disabled, and then deserializes. Deserialization first tries one batch pass that builds an ID
 * map and links each item to its Connection by ConnectionID. If any entry fails, it falls back to
 * per-item deserialization. When Connection is assigned, the counters and security group already
 * set on the item are copied onto it, so those must be set first.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class DatabaseConnectionInformation : IDisposable
    {
        private Connection connection;
        
        public int? AttachmentCount { get; set; }

        public int? AttachmentPrivateCount { get; set; }

        public Connection Connection 
        { 
            get
            {
                return connection;
            }
            set
            {
                // Only non-null counters overwrite the connection's values; a null keeps whatever
                // the deserialized connection had.
                connection = value;

                if (connection == null)
                {
                    return;
                }

                if (SecurityGroup != null)
                {
                    connection.SecurityGroup = SecurityGroup.Value;
                }

                if (AttachmentCount != null)
                {
                    connection.Stats.AttachmentCount = AttachmentCount.Value;
                }

                if (AttachmentPrivateCount != null)
                {
                    connection.Stats.AttachmentPrivateCount = AttachmentPrivateCount.Value;
                }
                
                if (TodoOpenCount != null)
                {
                    connection.Stats.TodoOpenCount = TodoOpenCount.Value;
                }
                
                if (HandbookCount != null)
                {
                    connection.Stats.HandbookCount = HandbookCount.Value;
                }
            }
        }
        
        public Guid ConnectionID { get; set; }

        public string Data { get; set; }

        public ConnectionEngine Engine { get; set; }

        public int? HandbookCount { get; set; }

        public object Object { get; set; }

        public string RepositoryID { get; set; }

        public Guid? SecurityGroup { get; set; }

        public int? TodoOpenCount { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Returns null for null input. The list is materialized so that decryption and
        /// deserialization work on the same item objects.
        /// </summary>
        public static Connection[] DecryptAndDeserializeData(BaseConnectionDataSource dataSource, IEnumerable<DatabaseConnectionInformation> connections)
        {
            using (var stopWatch = DebugStopwatchManager.Create("DecryptData"))
            {
                if (connections == null)
                {
                    return null;
                }

                connections = connections.ToList();
                stopWatch.Count = connections.Count();

                if (!OptionManager.Options.DisableMultiThreadLoading)
                {
                    // Decryption failures are swallowed here, because allowFail is false.
                    // VerifyDecryption then retries sequentially every item whose Data is empty or
                    // holds invalid XML characters. The sequential path below has no such retry.
                    Parallel.ForEach(connections, c => { DecryptData(dataSource, c); });
                    VerifyDecryption(dataSource, connections);
                }
                else
                {
                    connections.ForEach(c => c.DecryptData(dataSource));
                }
            }

            return DeserializeData(connections);
        }

        public static void DecryptData(BaseConnectionDataSource dataSource, DatabaseConnectionInformation item, bool allowFail = false)
        {
            item?.DecryptData(dataSource, allowFail);
        }

        public static void DeserializeData(DatabaseConnectionInformation item, bool throwException)
        {
            item?.DeserializeData(throwException);
        }

        /// <summary>
        /// Returns null for null input. Duplicate IDs are logged, and only the first connection per
        /// ID is linked back to items, but the returned array still holds every deserialized
        /// connection. For example, entries A, B and B give three connections but a map of two.
        /// </summary>
        public static Connection[] DeserializeData(IEnumerable<DatabaseConnectionInformation> connections)
        {
            using (var stopWatch = DebugStopwatchManager.Create("DeserializeData"))
            {
                if (connections == null)
                {
                    return null;
                }

                connections = connections.ToList();
                
                bool useMultithread = !OptionManager.Options.DisableMultiThreadLoading;
                List<Connection> connectionList = new List<Connection>();

                try
                {
                    bool success = true;

                    foreach (var connectionData in connections)
                    {
                        bool entryLoaded;
                        // Passing a one-element array keeps this loop on the batch loader;
                        // entryLoaded false for any single item abandons the whole batch.
                        var conns = SerializationManager.LoadObjectFromString<Connection>(new[] {connectionData.Data}, out entryLoaded, true);

                        if (!entryLoaded)
                        {
                            success = false;
                            break;
                        }

                        // Only a non-null RepositoryID is stamped here, while the fallback path
                        // below assigns it even when it is null.
                        if (connectionData.RepositoryID != null)
                        {
                            foreach (var conn in conns)
                            {
                                conn.RepositoryID = connectionData.RepositoryID;
                            }
                        }
                        
                        connectionList.AddRange(conns);
                    }

                    if (success)
                    {
                        Dictionary<Guid, Connection> connIdMap;

                        try
                        {
                            connIdMap = connectionList.ToDictionary(r => r.ID, r => r);
                        }
                        catch (ArgumentException)
                        {
                            var lookup = connectionList.ToLookup(r => r.ID, r => r);

                            string details = lookup.Where(l => l.Count() > 1).Select(t => t.First().ID.ToString()).Aggregate((p, n) => p + Environment.NewLine + n);
                            LogManager.LogDebug("Duplicate ID" + Environment.NewLine + details);

                            connIdMap = lookup.ToDictionary(l => l.Key, t => t.First());
                        }

                        connections.ForEach(c =>
                        {
                            // Items whose ConnectionID matches no deserialized connection get
                            // null, which also skips the counter copy in the setter.
                            c.Connection = connIdMap.ContainsKey(c.ConnectionID) ? connIdMap[c.ConnectionID] : null;
                        });

                        stopWatch.Count = connectionList.Count;
                        return connectionList.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }

                // Reached when an entry failed to load or when the batch threw; items already
                // linked are deserialized again.
                LogManager.LogDebug("Failed to deserialize in a single batch.");

                if (useMultithread)
                {
                    // The parallel pass runs first, and items still without a Connection then get
                    // one sequential retry.
                    Parallel.ForEach(connections, c => { DeserializeData(c, false); });
                    connections.Where(c => c.Connection == null).ForEach(c => { DeserializeData(c, false); });
                }
                else
                {
                    connections.ForEach(c => { c.DeserializeData(); });
                }

                // Items whose deserialization failed are dropped from the result.
                connectionList = connections.Where(c => c.Connection != null).ForEach(c =>
                {
                    c.Connection.RepositoryID = c.RepositoryID;
                }).Select(c => c.Connection).ToList();

                stopWatch.Count = connectionList.Count;
                return connectionList.ToArray();
            }
        }

        /// <summary>
        /// Overwrites Data with the provider's decryption of Value. On failure the error is shown
        /// only at Warning debug level, Data keeps its previous content, and the exception is
        /// rethrown only when allowFail is true.
        /// </summary>
        public void DecryptData(BaseConnectionDataSource dataSource, bool allowFail = false)
        {
            try
            {
                Data = this.Engine.SecurityProvider.Decrypt(dataSource, ConnectionID, Value);
            }
            catch
            {
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Warning))
                {
                    Managers.UIManager.ShowErrorMessage(MsgResources.UnableToReadTheConnectionData);
                }

                if (allowFail)
                {
                    throw;
                }
            }    

        }

        public void DeserializeData(bool throwException = false)
        {
            // With empty Data nothing is loaded, and Connection keeps its earlier value.
            if (string.IsNullOrEmpty(Data))
            {
                return;
            }

            try
            {
                try
                {
                    this.Connection = SerializationManager.LoadObjectFromString<Connection>(Data);
                }
                catch
                {
                    // Retries once with the byte-order mark removed, for data that fails to parse
                    // with the mark at the start.
                    this.Connection = SerializationManager.LoadObjectFromString<Connection>(Data.RemoveBOM());
                }
            }
            catch (Exception ex)
            {
                // The log shows only the first 20 characters of Data plus its length, for example
                // "...(5120)".
                LogManager.LogDebugErrorWithoutErrorHandling(new Exception($"\r\nConnectionID: {ConnectionID}\r\nData: {Data.SubString(0, 20)}...({Data.Length})\r\n", ex));

                if (throwException)
                {
                    throw;
                }

                // Logs silently only when neither Warning debug level nor profiling is on.
                if (!OptionManager.Options.IsDebugLevel(DebugLevel.Warning) && !ProfileManager.IsEnabled)
                {
                    LogManager.LogSilentError(ex);
                }
            }
        }

        public void Dispose()
        {
            this.Data = string.Empty;
            this.Value = string.Empty;
            // Assigning null returns early in the setter, so no counters are copied.
            this.Connection = null;
        }

        /// <summary>
        /// Runs sequentially after the parallel decryption and uses the instance method with
        /// allowFail false, so a second failure is also swallowed.
        /// </summary>
        static void VerifyDecryption(BaseConnectionDataSource dataSource, IEnumerable<DatabaseConnectionInformation> connections)
        {
            connections
                .Where(c => string.IsNullOrEmpty(c.Data) || c.Data.ContainsInvalidXmlChar())
                .ForEach(c => c.DecryptData(dataSource));
        }
    }
}
