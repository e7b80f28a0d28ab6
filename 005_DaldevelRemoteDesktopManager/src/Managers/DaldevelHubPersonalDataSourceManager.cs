/*
 * Keeps one web client and one decrypted data key for each personal hub data source, and routes
 * every vault operation through them. Connect must run first. It registers the client, reads the
 * user record, unwraps the data key with the supplied private key and stores that key. Later calls
 * look up the client by data source ID and fail with a 401 API exception when none is registered.
 * They also use the stored key to encrypt or decrypt the JSON of entries, attachments, handbook
 * pages and favorites, carried as base64. Disconnect drops both the client and the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Daldevel.Cryptography;
using Daldevel.Hub.Lucid.Clients;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Utils = Daldevel.Cryptography.Utils;
    public static class DaldevelHubPersonalDataSourceManager
    {
        #region Fields

        /// <summary>
        /// One client per data source ID. Connect adds it, Disconnect removes it, and GetClient
        /// throws when it is absent.
        /// </summary>
        private static readonly Dictionary<Guid, HubPersonalClient> hubClients = new Dictionary<Guid, HubPersonalClient>();
        /// <summary>
        /// Decrypted data key per data source ID, stored only after Connect has unwrapped it.
        /// GetDataKey returns null for an unknown ID instead of throwing.
        /// </summary>
        private static readonly Dictionary<Guid, byte[]> dataKeys = new Dictionary<Guid, byte[]>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// True only when the current data source is this hub type; when
        /// ConnectionManager.DataSource is null the type test yields false.
        /// </summary>
        public static bool IsCurrentDataSource
        {
            get
            {
                return ConnectionManager.DataSource is HubPersonalConnectionDataSource;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only the connection's ID is sent. A data source with no registered client throws out of
        /// GetClient.
        /// </summary>
        public static void AddRecentlyUsed(Guid dataSourceID, Connection connection)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            client.AddRecentlyUsed(connection.ID);
        }

        /// <summary>
        /// The date is converted to UTC before it is sent. Client errors are logged and give false,
        /// but GetClient is called outside the try, so an unregistered data source throws instead
        /// of returning false.
        /// </summary>
        public static bool ClearDeletedEntriesBefore(Guid dataSourceID, DateTime date)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            try
            {
                client.ClearDeletedEntriesBeforeDate(date.ToUniversalTime());
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        public static void ClearRecentlyUsed(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            client.ClearRecentlyUsedEntries();
        }

        /// <summary>
        /// The client is registered before the user lookup, so it stays registered when Connect
        /// returns false. Only the data key is stored when all steps succeed.
        /// </summary>
        public static bool Connect(HubPersonalConnectionDataSource dataSource, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            // Every request from this client passes through a HubPersonalClientDelegate message
            // handler built from the data source's web authentication.
            HubPersonalClient client = new HubPersonalClient(new HttpClient(new HubPersonalClientDelegate(dataSource.WebAuthentication)))
            {
                BaseUrl = dataSource.Server
            };

            SetClient(dataSource.ID, client);

            User user = null;
            // A failed user request is logged and leaves user null, which falls into the first
            // message branch below.
            try
            {
                user = client.GetUser();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
            }

            if (user == null)
            {
                UIManager.ShowMessage(Properties.MsgResources.UnableToGetUserInformation);
                return false;
            }
            else if (string.IsNullOrEmpty(user?.DkPrivateKey))
            {
                UIManager.ShowMessage(Properties.MsgResources.PleaseVisitHubPersonalWebsiteToInitializeYourVault);
                return false;
            }

            // Two-stage unwrap. The base64url argument is decrypted with privateKeyBytes to give
            // the real private key, and that key decrypts the user's standard-base64 DkPrivateKey
            // into the data key. Only the second result is checked for null.
            byte[] privateKeyBytesDecrypted = Managed.DecryptAsymmetric(Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);

            byte[] dataKey = Managed.DecryptAsymmetric(Utils.DecodeFromBase64(user.DkPrivateKey), privateKeyBytesDecrypted);
            if (dataKey == null)
            {
                UIManager.ShowMessage(Properties.MsgResources.UnableToDecryptTheData);
                return false;
            }

            // From here on, every Encrypt/Decrypt helper for this data source can find its key.
            SetDataKey(dataSource.ID, dataKey);

            // The Lucid call runs after the key is stored, so an exception here propagates out of
            // Connect with both client and key already registered.
            dataSource.LucidEncryptionContextJson = JsonManager.SaveObjectToString(GetLucidEncryptionContext(dataSource));

            dataSource.HubContextJson = JsonManager.SaveObjectToString(user);

            return true;
        }

        /// <summary>
        /// Builds a separate LucidClient against the authority from the cloud login parameters,
        /// using a new HttpClient with the same authentication handler on each call.
        /// </summary>
        public static EncryptionContext GetLucidEncryptionContext(HubPersonalConnectionDataSource dataSource)
        {
            var loginParameters = CloudManager.GetLoginParameters();
            var httpClient = new HttpClient(new HubPersonalClientDelegate(dataSource.WebAuthentication));
            var client = new LucidClient(loginParameters.Authority, httpClient);

            return client.ApiV1AccountEncryptionContext();
        }

        /// <summary>
        /// Returns false unconditionally, so an offline connection never succeeds for this data
        /// source.
        /// </summary>
        public static bool ConnectOffline(HubPersonalConnectionDataSource dataSource)
        {
            return false;
        }

        /// <summary>
        /// Base64 ciphertext is decrypted with the data key, read as UTF-8 JSON and turned into a
        /// Connection. Any failure is logged and gives null, and callers skip null results.
        /// </summary>
        public static Connection ConvertEntryToConnection(Guid dataSourceID, Entry entry)
        {
            try
            {
                string json = DecryptDataAsUTF8String(dataSourceID, entry.Data);
                return JsonManager.LoadObjectFromString<Connection>(json);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return null;
            }
        }

        /// <summary>
        /// New and existing pages share the same PutHandbookPage call, keyed by the page's own ID.
        /// </summary>
        public static void CreateHandbookPage(Guid dataSourceID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            UpdateHandbookPage(dataSourceID, connectionID, handbook);
        }

        /// <summary>
        /// Base64 text is decoded to bytes, decrypted with the data key, then read as UTF-8. This
        /// is the inverse of EncryptJSONStringDataAsBase64String.
        /// </summary>
        public static string DecryptDataAsUTF8String(Guid dataSourceId, string base64Data)
        {
            return Utils.ByteArrayToUtf8String(DecryptData(dataSourceId, base64Data));
        }

        /// <summary>
        /// Calls the client's ClearDeletedEntries and changes no local state.
        /// </summary>
        public static void DeleteAllEntries(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.ClearDeletedEntries();
        }

        public static void DeleteAttachment(Guid dataSourceId, Guid connectionId, Guid attachmentId)
        {
            var client = GetClient(dataSourceId);
            client.DeleteAttachment(connectionId, attachmentId);
        }

        public static void DeleteEntry(Guid dataSourceID, Guid connectionID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.DeleteEntry(connectionID);
        }

        public static void DeleteEntryHistory(Guid dataSourceID, Guid connectionID, Guid historyUuid)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            client.DeleteEntryHistory(connectionID, historyUuid);
        }

        /// <summary>
        /// Same pattern as ClearDeletedEntriesBefore: UTC conversion, and only client errors are
        /// caught and turned into false.
        /// </summary>
        public static bool DeleteEntryHistoryBefore(Guid dataSourceID, DateTime date)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            try
            {
                client.ClearEntryHistoryBefore(date.ToUniversalTime());
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        public static void DeleteHandbookPage(Guid dataSourceID, Guid connectionID, Guid handbookPageID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.DeleteHandbookPage(connectionID, handbookPageID);
        }

        /// <summary>
        /// The history ID arrives as a string and goes through Guid.Parse, which throws on a value
        /// that is not a GUID.
        /// </summary>
        public static void DeleteHandbookPageHistory(Guid dataSourceID, Guid connectionID, Guid handbookPageID, string handbookPageHistoryID)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            client.DeleteHandbookPageHistory(connectionID, handbookPageID, Guid.Parse(handbookPageHistoryID));
        }

        /// <summary>
        /// Dictionary.Remove tolerates missing keys, so repeated calls are harmless. Afterwards
        /// GetClient throws 401 and GetDataKey returns null for this ID.
        /// </summary>
        public static void Disconnect(Guid dataSourceID)
        {
            RemoveClient(dataSourceID);
            RemoveDataKey(dataSourceID);
        }

        /// <summary>
        /// A missing response or missing content gives null. Otherwise the content is decrypted
        /// with the data key and returned as raw bytes.
        /// </summary>
        public static byte[] DownLoadAttachment(Guid dataSourceID, Guid attachmentId)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            var AttachmentResponse = client.DownloadAttachment(attachmentId);

            if (AttachmentResponse?.Content == null)
                return null;

            return DecryptData(dataSourceID, AttachmentResponse.Content);
        }

        /// <summary>
        /// Returns null unconditionally for this data source type.
        /// </summary>
        public static UserSettings GetUserSettings(Guid dataSourceID)
        {
            return null;
        }

        public static IEnumerable<AttachmentItem> GetConnectionAttachments(Guid dataSourceId, Connection connection, bool getContent = false)
        {
            return GetConnectionAttachments(dataSourceId, connection.ID, getContent);
        }

        /// <summary>
        /// Select is lazy, so each attachment's metadata is decrypted only when the result is
        /// enumerated, and again on every enumeration, using the key present at that moment.
        /// ConnectionID is overwritten with the requested connectionId.
        /// </summary>
        public static IEnumerable<AttachmentItem> GetConnectionAttachments(Guid dataSourceId, Guid connectionId, bool getContent = false)
        {
            var client = GetClient(dataSourceId);

            var entryAttachments = client.GetEntryAttachments(connectionId);
            return entryAttachments.Select(r =>
            {
                var attachmentItem = JsonManager.LoadObjectFromString<AttachmentItem>(DecryptDataAsUTF8String(dataSourceId, r.MetaData));
                attachmentItem.ConnectionID = connectionId;

                return attachmentItem;
            });
        }

        public static List<EntryHistory> GetConnectionHistory(Guid dataSourceID, Guid connectionID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            // ToList fetches the whole history eagerly, so request errors surface here.
            return client.GetEntryHistory(connectionID).ToList();
        }

        public static EntryHistory GetConnectionHistory(Guid dataSourceID, Guid connectionID, Guid historyUuid)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            return client.GetEntryHistoryItem(connectionID, historyUuid);
        }

        /// <summary>
        /// GetEntries runs outside the try, so request and 401 errors propagate. Entries that fail
        /// to decrypt are already skipped one by one, so the catch covers failures in enumeration
        /// or in the prepare steps, and returns null for the whole list.
        /// </summary>
        public static Connection[] GetConnections(Guid dataSourceID)
        {
            IEnumerable<Entry> entries = GetClient(dataSourceID).GetEntries();

            try
            {
                return GetConnectionListFromEntries(dataSourceID, entries).ToArray();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the data source never connected or was disconnected. Encrypt/Decrypt
        /// helpers then pass that null key to Managed.
        /// </summary>
        public static byte[] GetDataKey(Guid dataSourceID)
        {
            if (!dataKeys.ContainsKey(dataSourceID))
                return null;

            return dataKeys[dataSourceID];
        }

        public static IEnumerable<Entry> GetDeletedEntries(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            return client.GetDeletedEntries();
        }

        /// <summary>
        /// The favorites record is one encrypted JSON blob, decrypted with the data key and parsed
        /// into the folder container.
        /// </summary>
        public static FavoriteFolderContainer GetFavorites(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            var favoriteEntry = client.GetFavorites();
            var json = DecryptDataAsUTF8String(dataSourceID, favoriteEntry.Data);

            return JsonManager.LoadObjectFromString<FavoriteFolderContainer>(json);
        }

        /// <summary>
        /// Serialized through SerializationManager, the same serializer the string overload of
        /// SaveFavorites uses to parse favorites back.
        /// </summary>
        public static string GetFavoritesAsXMLString(Guid dataSourceID)
        {
            return SerializationManager.SaveObjectToString(GetFavorites(dataSourceID));
        }

        /// <summary>
        /// Each history record carries a full encrypted page, which is decrypted to fill name, user
        /// and data. HistoryType is "i" for Create and "u" for any other type, and every item is
        /// marked revertable.
        /// </summary>
        public static ConnectionHandbookPageHistory[] GetHandbookPageHistories(Guid dataSourceID, Guid connectionID, Guid handbookPageID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            IEnumerable<HandbookPageHistory> handbooks = client.GetHandbookPageHistory(connectionID, handbookPageID);

            var histories = handbooks.Select(history =>
            {
                ConnectionHandbookPage page = JsonManager.LoadObjectFromString<ConnectionHandbookPage>(DecryptDataAsUTF8String(dataSourceID, history.HandbookPage.Data));
                return new ConnectionHandbookPageHistory()
                {
                    ConnectionID = connectionID.ToString(),
                    ID = history.Id.ToString(),
                    ConnectionHandbookPageID = handbookPageID.ToString(),
                    Name = page.Name,
                    HistoryType = history.Type == HandbookPageHistoryType.Create ? "i" : "u",
                    IsRevertable = true,
                    ModifiedDate = history.ModificationDate,
                    ModifiedUsername = page.ModifiedUsername,
                    ModifiedLoggedUsername = page.ModifiedLoggedUsername,
                    Data = page.Data
                };
            });

            // ToArray forces decryption of all histories here, so a bad record throws from this
            // method.
            return histories.ToArray();
        }

        /// <summary>
        /// Retrieves handbook pages for a given connection and data source.
        /// The handbook pages are returned as a collection of <see cref="ConnectionHandbookPage"/>.
        /// </summary>
        /// <param name="dataSourceID">
        /// Specifies the data source from which to retrieve the connection handbook pages.
        /// This parameter is used to identify the client and to decrypt the data associated with the handbook pages.
        /// </param>
        /// <param name="connectionID">
        /// A unique identifier for the connection whose associated handbook pages are to be retrieved.
        /// This ID is utilized to specifically fetch the handbook pages linked to that connection.
        /// </param>
        /// <returns>
        /// A collection of <see cref="ConnectionHandbookPage"/>, each representing a handbook page linked 
        /// to the specified connection ID and retrieved from the specified data source.
        /// </returns>
        public static IEnumerable<ConnectionHandbookPage> GetHandbookPages(Guid dataSourceID, Guid connectionID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            // Returned lazily: pages are decrypted and parsed only when the caller enumerates.
            var connectionHandbookPages = client.GetHandbookPages(connectionID).Select(handbookPage =>
            {
                return DecryptDataAsUTF8String(dataSourceID, handbookPage.Data);
            })
            .Select(JsonManager.LoadObjectFromString<ConnectionHandbookPage>);

            return connectionHandbookPages;
        }

        /// <summary>
        /// Entries that fail to convert become null and are filtered out. Date keeps only the
        /// calendar day of the timestamp, so an access at 14:35 is stored as midnight of that day.
        /// </summary>
        public static List<MRUConnection> GetRecentlyUsed(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            return client.GetRecentlyUsedEntries().Select(recent =>
            {
                Connection connection = ConvertEntryToConnection(dataSourceID, recent.Entry);
                if (connection == null)
                    return null;

                return new MRUConnection(connection) { Date = recent.Timestamp.Date };
            }).Where(conn => conn != null).ToList();
        }

        public static bool HasDataKey(Guid dataSourceID)
        {
            return GetDataKey(dataSourceID) != null;
        }

        /// <summary>
        /// A value that is not marked encrypted is returned unchanged. An encrypted one is
        /// decrypted with the data key, and if that gives null, the unwrapped Data is returned
        /// instead.
        /// </summary>
        public static string ResolvePassword(Guid dataSourceID, string password)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(password);
            if (!sensitiveProperty.IsEncrypted())
            {
                return password;
            }

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, GetDataKey(dataSourceID)) ?? sensitiveProperty.Data;
        }

        /// <summary>
        /// Returns early when no password is encrypted. Otherwise the connection's own passwords
        /// are decrypted first, then each foreign password property.
        /// </summary>
        public static void ResolvePasswords(Guid dataSourceID, Connection connection)
        {
            if (!connection.IsAnyPasswordEncrypted())
            {
                return;
            }

            connection.DecryptPasswords(GetDataKey(dataSourceID));

            DecryptForeignPasswords(dataSourceID, connection);
        }

        /// <summary>
        /// Writes back only when the attachment password is marked encrypted. ResolvePassword
        /// parses the value again and may fall back to the raw data.
        /// </summary>
        public static void ResolvePasswords(Guid dataSourceID, Connection connection, AttachmentItem attachmentItem)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(attachmentItem.Password);
            if (!sensitiveProperty.IsEncrypted())
            {
                return;
            }

            attachmentItem.Password = ResolvePassword(dataSourceID, attachmentItem.Password);
        }

        /// <summary>
        /// Unlike ResolvePassword, the unencrypted case returns the parsed Data rather than the
        /// original string. The encrypted case treats Data as base64 ciphertext under the data key,
        /// with no null fallback.
        /// </summary>
        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);
            if (!sensitiveProperty.IsEncrypted())
            {
                return sensitiveProperty.Data;
            }

            return DecryptDataAsUTF8String(dataSourceID, sensitiveProperty.Data);
        }

        public static void ResolveSensitives(Guid dataSourceID, Connection connection)
        {
            if (!connection.IsAnySensitiveEncrypted())
            {
                return;
            }

            // Only runs when at least one sensitive value is still encrypted.
            connection.DecryptSensitives(GetDataKey(dataSourceID));
        }

        /// <summary>
        /// Restores history snapshots as live entries. Each snapshot is parsed with
        /// SerializationManager, skipped if its ID already exists, re-encrypted and sent. Only
        /// responses with status 200 are counted. The return value equals the out parameter.
        /// </summary>
        public static int ResurrectEntries(Guid dataSourceID, ConnectionHistoryEntity[] connectionHistoryEntities, out int restored)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            restored = 0;
            foreach (ConnectionHistoryEntity entity in connectionHistoryEntities)
            {
                Connection connection = SerializationManager.LoadObjectFromString<Connection>(entity.Data, false);

                if (GroupConnectionTypeManager.IsDuplicate(connection, false, true))
                {
                    continue; // Cannot copy with same id
                }

                //the parent group may have been updated
                if (EngineCurrencyManager.CurrentUIEngine.Groups.All(folder => folder.Group != connection.Group) && connection.ConnectionType != ConnectionType.Group)
                {
                    connection.Group = string.Empty;
                }

                SaveEntriesRequest req2 = new SaveEntriesRequest();
                {
                    req2.EntryId = connection.ID;
                    // The whole connection JSON is encrypted with the data key. Unlike
                    // SaveConnection, sensitive fields and passwords are not encrypted one by one
                    // first.
                    req2.Data = EncryptConnectionAsBase64String(dataSourceID, connection);
                }
                var response = client.RestoreEntry(req2);
                if (response.StatusCode == 200)
                {
                    restored++;
                }
            }

            return restored;
        }

        /// <summary>
        /// Removes the ID from favorites before deleting the entry, so a failing delete still
        /// leaves favorites updated. Every exception inside the try, including one from
        /// GetFavorites, is logged and gives false.
        /// </summary>
        public static bool SafeDelete(Guid dataSourceID, Guid connectionId)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            try
            {
                FavoriteFolderContainer favorites = GetFavorites(dataSourceID);
                // Find returns only the first folder listing the ID, and a null container yields
                // no folder.
                FavoriteFolder favFolder = favorites?.Folders.Find(f => f.IDList.Split(';').Contains(connectionId.ToString()));
                if (favFolder != null)
                {
                    // The ID is dropped from the semicolon list, e.g. "a;b;c" without "b" becomes
                    // "a;c", and its payload is removed too.
                    favFolder.IDList = string.Join(";", favFolder.IDList.Split(';').Where(id => id != connectionId.ToString()).ToArray());
                    favFolder.Payloads = favFolder.Payloads.Where(p => p.ID != connectionId.ToString()).ToArray();
                    SaveFavorites(dataSourceID, favorites);
                }

                client.SafeDeleteEntry(connectionId);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Metadata is always encrypted and sent. File content is encrypted and set only when data
        /// is given, otherwise Attachment stays unset. The MIME type comes from the file name.
        /// </summary>
        public static void SaveAttachment(Guid dataSourceID, AttachmentItem attachmentItem, byte[] data = null)
        {
            var client = GetClient(dataSourceID);

            var req = new UpdateAttachmentRequest();
            {
                req.AttachmentId = attachmentItem.ID;
                req.EntryId = attachmentItem.ConnectionID;
                req.MetaData = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(attachmentItem));
                req.MimeType = FileManager.GetMIMEType(attachmentItem.Filename);
                if (data != null)
                {
                    req.Attachment = EncryptDataAsBase64String(dataSourceID, data);
                }
            }

            client.UploadAttachment(req);
        }

        /// <summary>
        /// Conversion asks the passed connection itself to encrypt its sensitive fields and
        /// passwords before serializing. The method returns true and lets client errors propagate.
        /// </summary>
        public static bool? SaveConnection(Guid dataSourceID, Connection connection)
        {
            Entry entry = ConvertConnectionToEntry(dataSourceID, connection);

            HubPersonalClient client = GetClient(dataSourceID);

            SaveEntriesRequest req = new SaveEntriesRequest();
            {
                req.Data = entry.Data;
                req.EntryId = entry.Id;
                // Splash screen connections are saved without being added to recently used.
                req.AddToRecentlyUsed = connection.ConnectionType != ConnectionType.SplashScreen;
            }

            client.SaveEntry(req);

            return true;
        }

        public static void SaveFavorites(Guid dataSourceID, string cacheID, string data)
        {
            // Parses the string with SerializationManager, mirroring GetFavoritesAsXMLString, then
            // saves through the private overload.
            SaveFavorites(dataSourceID, SerializationManager.LoadObjectFromString<FavoriteFolderContainer>(data, false));
        }

        public static void UpdateHandbookPage(Guid dataSourceID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            HandbookPage handbookPage = new HandbookPage();
            {
                // handbook.ID must be a GUID string, since Guid.Parse throws otherwise.
                handbookPage.Id = Guid.Parse(handbook.ID);
                handbookPage.Data = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(handbook));
            }

            client.PutHandbookPage(connectionID, handbookPage.Id, handbookPage);
        }

        /// <summary>
        /// Field-level encryption is skipped if any sensitive value, or any password, is already
        /// encrypted. The resulting JSON is then encrypted as a whole with the same data key.
        /// </summary>
        private static Entry ConvertConnectionToEntry(Guid dataSourceID, Connection connection)
        {
            Entry entry = new Entry() { Id = connection.ID };

            if (!connection.IsAnySensitiveEncrypted())
            {
                connection.EncryptSensitives(GetDataKey(dataSourceID));
            }

            if (!connection.IsAnyPasswordEncrypted())
            {
                connection.EncryptPasswords(GetDataKey(dataSourceID));
            }

            entry.Data = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(connection));

            return entry;
        }

        private static byte[] DecryptData(Guid dataSourceId, string base64Data)
        {
            byte[] cipherText = Utils.DecodeFromBase64(base64Data);
            return DecryptData(dataSourceId, cipherText);
        }

        /// <summary>
        /// Passes the stored data key and a null third argument to Managed.Decrypt. With no key
        /// registered, the key argument is null.
        /// </summary>
        private static byte[] DecryptData(Guid dataSourceId, byte[] data)
        {
            byte[] dataKey = GetDataKey(dataSourceId);
            return Managed.Decrypt(data, dataKey, null);
        }

        /// <summary>
        /// Each foreign password definition's value is replaced by its decrypted string. The data
        /// key is looked up once per property.
        /// </summary>
        private static void DecryptForeignPasswords(Guid dataSourceID, Connection connection)
        {
            foreach (var sensitivePropDefinition in connection.GetForeignSensitivePropertyDefinitions(SensitivePropertyType.Password))
            {
                connection.SetSensitivePropertyValueFromString(sensitivePropDefinition, connection.DecryptForeignSensitiveOrPassword(sensitivePropDefinition.Value, GetDataKey(dataSourceID)));
            }
        }

        private static string EncryptConnectionAsBase64String(Guid dataSourceID, Connection connection)
        {
            return EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(connection));
        }

        private static byte[] EncryptData(Guid dataSourceID, string jsonStringData)
        {
            // JSON text is turned into UTF-8 bytes before encryption.
            byte[] bytes = Utils.StringToUtf8ByteArray(jsonStringData);
            return EncryptData(dataSourceID, bytes);
        }

        private static byte[] EncryptData(Guid dataSourceID, byte[] data)
        {
            byte[] dataKey = GetDataKey(dataSourceID);
            return Managed.Encrypt(data, dataKey);
        }

        private static string EncryptDataAsBase64String(Guid dataSourceID, byte[] data)
        {
            return Utils.EncodeToBase64String(EncryptData(dataSourceID, data));
        }

        /// <summary>
        /// Common upload path: JSON, then UTF-8, then encryption with the data key, then base64.
        /// </summary>
        private static string EncryptJSONStringDataAsBase64String(Guid dataSourceID, string jsonStringData)
        {
            return Utils.EncodeToBase64String(EncryptData(dataSourceID, jsonStringData));
        }

        /// <summary>
        /// Throws an API exception with status 401 and message "Unauthorized." when Connect has not
        /// registered a client or Disconnect removed it.
        /// </summary>
        private static HubPersonalClient GetClient(Guid dataSourceID)
        {
            if (hubClients.ContainsKey(dataSourceID))
                return hubClients[dataSourceID];

            throw new HubPersonalApiException("Unauthorized.", 401, string.Empty, null, null);
        }

        /// <summary>
        /// Entries that fail to decrypt are logged at debug level and skipped. Surviving
        /// connections run PrepareSensitives then PreparePasswords before being returned.
        /// </summary>
        private static List<Connection> GetConnectionListFromEntries(Guid dataSourceID, IEnumerable<Entry> entries)
        {
            List<Connection> connections = new List<Connection>();
            foreach (Entry entry in entries)
            {
                ProfileManager.LogDebug(string.Format("Preparing connection - {0}", entry.Id.ToString()));
                Connection connection = ConvertEntryToConnection(dataSourceID, entry);
                if (connection == null)
                {
                    ProfileManager.LogDebug(string.Format("Unable to prepare connection - {0}", entry.Id.ToString()));
                    continue;
                }

                connection.PrepareSensitives();
                connection.PreparePasswords();
                connections.Add(connection);
            }

            return connections;
        }

        private static void RemoveClient(Guid dataSourceID)
        {
            hubClients.Remove(dataSourceID);
        }

        private static void RemoveDataKey(Guid dataSourceID)
        {
            dataKeys.Remove(dataSourceID);
        }

        private static void SaveFavorites(Guid dataSourceID, FavoriteFolderContainer favorites)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            FavoriteEntry entry = new FavoriteEntry();
            {
                // CacheID must be a GUID string, because it becomes the favorites record ID.
                entry.Id = Guid.Parse(favorites.CacheID);
                entry.Data = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(favorites));
            }

            client.SaveFavorites(entry);
        }

        private static void SetClient(Guid dataSourceID, HubPersonalClient hubClient)
        {
            // The indexer overwrites, so reconnecting the same data source replaces its client.
            hubClients[dataSourceID] = hubClient;
        }

        private static void SetDataKey(Guid dataSourceID, byte[] dataKey)
        {
            // The indexer overwrites, so reconnecting replaces the previous data key.
            dataKeys[dataSourceID] = dataKey;
        }

        #endregion Methods
    }
}
