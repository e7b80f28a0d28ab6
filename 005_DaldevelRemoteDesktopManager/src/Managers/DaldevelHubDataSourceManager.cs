/*
 * Connects a remote desktop manager's connection model to a hub server, with one HubClient and one
 * company key per data source. Connect builds the client, checks the server version, runs a
 * pre-login, unwraps the company key with the user's private key and logs in. ConnectOffline
 * instead rebuilds only the company key, from a saved pre-login result and a private key obtained
 * through the offline password dialog. Most other methods look up the client, the key or both in
 * static dictionaries keyed by data source ID, so those must be filled first, and Disconnect
 * empties them. Entries travel as JSON encrypted with the company key, while secrets inside a
 * connection are encrypted again with per-entry keys that the server stores and returns on
 * request.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Lucid.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Utils = Daldevel.Cryptography.Utils;
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Static class, so its dictionaries are shared by every caller in the process for the lifetime
    /// of the application.
    /// </summary>
    public static class DaldevelHubDataSourceManager
    {
        /// <summary>
        /// True when ConnectionManager's active data source is a HubConnectionDataSource; it does
        /// not check whether a client or key is cached here for that source.
        /// </summary>
        public static bool IsCurrentDataSource => ConnectionManager.DataSource is HubConnectionDataSource;

        /// <summary>
        /// The three caches are keyed by data source ID. Disconnect clears the client, the
        /// company key and the cached user.
        /// </summary>
        private static readonly Dictionary<Guid, byte[]> companyKeys = new Dictionary<Guid, byte[]>();
        /// <summary>
        /// Filled by SetClient during Connect and emptied by RemoveClient; GetClient throws a 401
        /// ApiException for any ID that is not present.
        /// </summary>
        private static readonly Dictionary<Guid, HubClient> hubClients = new Dictionary<Guid, HubClient>();
        /// <summary>
        /// Filled lazily by GetCurrentUserFromCache on the first request for a data source.
        /// </summary>
        private static readonly Dictionary<Guid, AuthenticatedUser> usersCache = new Dictionary<Guid, AuthenticatedUser>();

        /// <summary>
        /// The connection goes through the entry conversion with excludeSensitivesOrPasswords set,
        /// so no fresh secret keys are generated; note that the conversion also mutates the passed
        /// connection, resetting its RepositoryID and clearing its security permissions.
        /// </summary>
        public static void AddRecentlyUsed(Guid dataSourceID, Guid repositoryID, Guid userID, Connection connection)
        {
            var connectionEntry = ConvertConnectionToEntry(dataSourceID, repositoryID, connection, excludeSensitivesOrPasswords: true);
            // Date is local time here; GetRecentlyUsed later sorts on Date.ToLocalTime().
            var recentEntry = new RecentEntry
            {
                EntryId = connection.ID,
                VaultId = repositoryID,
                Entry = connectionEntry,
                Date = DateTime.Now
            };

            var client = GetClient(dataSourceID);

            client.PutUserRecentEntries(userID, recentEntry);
        }

        /// <summary>
        /// The whole override object is serialized and encrypted with the company key, so only the
        /// user, vault and connection IDs travel in clear.
        /// </summary>
        public static void AddUserConnectionOverride(Guid dataSourceID, Guid repositoryID, BaseConnectionOverride connectionOverride)
        {
            var hubClient = GetClient(dataSourceID);
            // The first call per data source asks the server for the current user; later calls
            // read usersCache.
            var user = GetCurrentUserFromCache(dataSourceID);
            var entryOverride = ConvertConnectionOverrideToEntryOverride(dataSourceID, repositoryID, connectionOverride);

            hubClient.PutUserEntryOverride(user.Id, repositoryID, connectionOverride.ConnectionID, entryOverride);
        }
        
        /// <summary>
        /// Success means exactly status 200; any other code the client returns, such as 204, yields
        /// false.
        /// </summary>
        public static bool ClearConnectionHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            return GetClient(dataSourceID).DeleteEntryHistory(repositoryID, connectionID).StatusCode == 200;
        }

        public static void ClearRecentlyUsed(Guid dataSourceID, Guid userID)
        {
            GetClient(dataSourceID).DeleteUserRecentEntries(userID);
        }

        /// <summary>
        /// Order matters: the client must be cached before PreLogin, which finds it through
        /// GetClient, and the company key must be stored by DecryptHubKey before the offline
        /// context is saved. On any false return the client stays cached until Disconnect.
        /// </summary>
        public static bool Connect(HubConnectionDataSource dataSource, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            // The handler carries the data source's web authentication; GetLucidEncryptionContext
            // builds its own client with the same kind of handler.
            var hubClientHandler = new HubClientDelegate(dataSource.WebAuthentication);
            var hubClient = new HubClient(dataSource.HubHost, new HttpClient(hubClientHandler));
            SetClient(dataSource.ID, hubClient);

            // The version string is stored on the data source before it is parsed, so it is kept
            // even when the check below rejects the server.
            var serverVersionString = hubClient.GetHealthz().Version;
            dataSource.ServerVersion = serverVersionString; 
            // System.Version throws for a string not in major.minor[.build[.revision]] form, so a
            // malformed version surfaces as an exception rather than a false return.
            var serverVersion = new Version(serverVersionString);

            // Example: a server reporting 2019.3.1 has Major 2019 and is rejected with the
            // migrator message; 2020.1 passes the check.
            if (serverVersion.Major < 2020)
            {
                UIManager.ShowMessage(MsgResources.YourDaldevelPasswordHubVersionIsOutdatedPleaseUseMigratorToUpgrade);
                return false;
            }

            // PreLogin returns null after showing its own message when the server refuses;
            // DecryptHubKey treats a null result as access denied.
            var preLoginResult = PreLogin(dataSource);
            if (!DecryptHubKey(dataSource, preLoginResult, privateKeyBase64Url, privateKeyBytes))
            {
                return false;
            }

            // Login runs only once the company key is known; a non-200 status returns false
            // without a message, leaving both key and client cached.
            var loginResult = hubClient.Login();
            if (loginResult.StatusCode != 200)
            {
                return false;
            }

            // Save parameters for offline usage
            dataSource.LucidEncryptionContextJson = JsonManager.SaveObjectToString(GetLucidEncryptionContext(dataSource));
            // The AuthenticationResult saved here, with its EncryptedHubKey, is what
            // ConnectOffline later decrypts; the encryption context saved just above is what the
            // offline password dialog receives.
            dataSource.HubContextJson = JsonManager.SaveObjectToString(PreLogin(dataSource));

            return true;
        }

        /// <summary>
        /// A key already cached for this source returns true without any prompt. Only the company
        /// key is restored here; no HubClient is cached, so methods that call GetClient still throw
        /// the 401 ApiException for this data source.
        /// </summary>
        public static bool ConnectOffline(HubConnectionDataSource sharedDataSource)
        {
            var companyKey = GetCompanyKey(sharedDataSource.ID);
            if (companyKey != null)
            {
                return true;
            }

            // Both saved JSON contexts come from an earlier successful Connect; if either is null
            // or empty there is nothing to unlock with.
            if (string.IsNullOrEmpty(sharedDataSource.HubContextJson) || string.IsNullOrEmpty(sharedDataSource.LucidEncryptionContextJson))
            {
                return false;
            }

            var authenticationResult = JsonManager.LoadObjectFromString<AuthenticationResult>(sharedDataSource.HubContextJson);
            var encryptionContext = JsonManager.LoadObjectFromString<EncryptionContext>(sharedDataSource.LucidEncryptionContextJson);

            // The dialog receives the saved encryption context and returns the private key bytes;
            // cancelling returns false with nothing cached.
            var offlinePasswordResult = UIService.ShowHubOfflinePassword(encryptionContext);
            if(offlinePasswordResult.Canceled)
            {
                return false;
            }

            try
            {
                // A single unwrap step, unlike DecryptHubKey: the dialog's PrivateKeyBytes decrypt
                // the saved hub key directly into the company key.
                companyKey = Managed.DecryptAsymmetric(Utils.DecodeFromBase64(authenticationResult.EncryptedHubKey), offlinePasswordResult.PrivateKeyBytes);
                SetCompanyKey(sharedDataSource.ID, companyKey);
            }
            catch (DaldevelCryptoException)
            {
                // A crypto exception leaves no key cached and returns false; exceptions of other
                // types propagate to the caller.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creation and update are the same PUT addressed by the page ID, so creating simply
        /// delegates to UpdateHandbookPage.
        /// </summary>
        public static void CreateHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            UpdateHandbookPage(dataSourceID, repositoryID, connectionID, handbook);
        }

        /// <summary>
        /// Reverses the wrapping done in ConvertEntryToConnection, restoring the entry's plain keys
        /// on connection.Hub; an empty encrypted key yields a null plain key.
        /// </summary>
        public static void DecryptHubConnectionKeys(Guid dataSourceID, Connection connection)
        {
            connection.Hub.SensitiveKey = DecryptHubConnectionKey(dataSourceID, connection.Hub.EncryptedSensitiveKey);
            connection.Hub.PasswordKey = DecryptHubConnectionKey(dataSourceID, connection.Hub.EncryptedPasswordKey);
        }

        /// <summary>
        /// Two-stage unwrap: privateKeyBytes decrypt the Base64Url private key, and that decrypted
        /// key then decrypts the Base64 EncryptedHubKey into the company key.
        /// </summary>
        public static bool DecryptHubKey(HubConnectionDataSource dataSource, AuthenticationResult preLoginResult, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            // A null result, a missing user or hub key, or a disabled user each show AccessDenied
            // and return false before any decryption is tried.
            if ((preLoginResult?.AuthenticatedUser == null) || (preLoginResult.EncryptedHubKey == null) || !preLoginResult.AuthenticatedUser.IsEnabled)
            {
                UIManager.ShowMessage(MsgResources.AccessDenied);
                return false;
            }

            byte[] companyKey;
            try
            {
                var privateKeyBytesDecrypted = Managed.DecryptAsymmetric(Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);
                companyKey = Managed.DecryptAsymmetric(Utils.DecodeFromBase64(preLoginResult.EncryptedHubKey), privateKeyBytesDecrypted);
            }
            catch (Exception)
            {
                // Any exception from decoding or from either decryption is reported as an
                // invitation problem and returns false; nothing is cached.
                UIManager.ShowMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                return false;
            }

            // Covers DecryptAsymmetric returning null without throwing.
            if (companyKey == null)
            {
                UIManager.ShowMessage(MsgResources.UnknownError);
                return false;
            }

            // The key is stored only after both stages succeed, replacing any earlier key for this
            // data source.
            SetCompanyKey(dataSource.ID, companyKey);

            return true;
        }

        public static void DeleteAttachment(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid attachmentID)
        {
            GetClient(dataSourceID).DeleteAttachment(repositoryID, connectionID, attachmentID);
        }

        /// <summary>
        /// Returns true whenever DeleteEntry returns; a failure can only reach the caller as an
        /// exception.
        /// </summary>
        public static bool DeleteConnection(Guid dataSourceId, Guid repositoryId, Guid connectionId)
        {
            GetClient(dataSourceId).DeleteEntry(repositoryId, connectionId);

            return true;
        }

        public static void DeleteHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID)
        {
            GetClient(dataSourceID).DeleteHandbookPage(repositoryID, connectionID, handbookPageID);
        }

        public static void DeleteHandbookPageHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID, int version)
        {
            GetClient(dataSourceID).DeleteHandbookPageHistory(repositoryID, connectionID, handbookPageID, version);
        }

        public static void DeletePasswordTemplate(Guid dataSourceId, Guid templateId)
        {
            GetClient(dataSourceId).DeletePasswordTemplate(templateId);
        }

        /// <summary>
        /// A server ApiException becomes false, but GetClient runs outside the try, so its own 401
        /// ApiException for an unconnected source propagates.
        /// </summary>
        public static bool DeleteTemplate(Guid dataSourceId, Guid templateId)
        {
            var client = GetClient(dataSourceId);

            try
            {
                client.DeleteEntryTemplate(templateId);
            }
            catch (ApiException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the cached current user's ID, so the override removed is the one
        /// AddUserConnectionOverride stored for this same user.
        /// </summary>
        public static void DeleteUserConnectionOverride(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var client = GetClient(dataSourceID);
            var user = GetCurrentUserFromCache(dataSourceID);

            client.DeleteUserEntryOverride(user.Id, repositoryID, connectionID);
        }

        /// <summary>
        /// The client is removed before the key. Later calls for this ID then throw the 401
        /// ApiException from GetClient. The cached user is removed as well.
        /// </summary>
        public static void Disconnect(Guid dataSourceId)
        {
            RemoveClient(dataSourceId);
            RemoveCompanyKey(dataSourceId);
            usersCache.Remove(dataSourceId);
        }

        /// <summary>
        /// Keeps only shared vaults in the Active state; each becomes a RepositoryEntity with the
        /// raw Vault kept in Tag.
        /// </summary>
        public static RepositoryEntity[] GetActiveSharedVaults(Guid dataSourceId)
        {
            var hubClient = GetClient(dataSourceId);
            var vaults = hubClient.GetVaults();
            // IsAllowedOffline below reads the converted user's CustomSecurity, which
            // ConvertUserToUserEntity builds from CanAccessOffline.
            var user = GetCurrentUser(dataSourceId);

            return vaults
                .Where(v => v.Type == VaultType.Shared)
                .Where(v => v.State == VaultState.Active)
                .Select(vault => new RepositoryEntity
                {
                    ID = vault.Id,
                    Description = vault.Description,
                    Name = vault.Name,
                    Tag = vault,
                    IsAllowedOffline = user.UserSecurity.CustomSecurityEntity.AllowOfflineMode
                }).ToArray();
        }

        /// <summary>
        /// Two layers: the data-key response header holds the attachment's data key encrypted with
        /// the company key, and the decrypted data key then decrypts the body, matching the two
        /// layers SaveAttachment builds.
        /// </summary>
        public static byte[] GetAttachmentContent(Guid dataSourceId, Guid repositoryId, Guid connectionId, Guid attachmentId)
        {
            var file = GetClient(dataSourceId).GetAttachmentFile(repositoryId, connectionId, attachmentId);
            // Only the first data-key header value is used; a response without the header passes
            // an empty string to DecryptWithKey.
            var attachmentKey = Managed.DecryptWithKey(file.Headers.ContainsKey("data-key") ? file.Headers["data-key"].First() : string.Empty, GetCompanyKey(dataSourceId), null);

            using (var ms = new MemoryStream())
            {
                // The whole response stream is buffered in memory before decryption, so memory use
                // grows with the attachment size.
                file.Stream.CopyTo(ms);
                return Managed.DecryptWithKey(ms.ToArray(), attachmentKey, null);
            }
        }

        /// <summary>
        /// The list is fetched at once, but decryption and JSON parsing run only when the result is
        /// enumerated, and the company key is read per item at that moment.
        /// </summary>
        public static IEnumerable<AttachmentItem> GetAttachments(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var attachments = GetClient(dataSourceID).GetAttachments(repositoryID, connectionID);
            return attachments.Select(attachment => Managed.DecryptWithKeyAsUtf8String(attachment.Data, GetCompanyKey(dataSourceID))).Select(JsonManager.LoadObjectFromString<AttachmentItem>);
        }

        /// <summary>
        /// Returns the same cached AuthenticatedUser that the other methods use; only the first
        /// call per data source reaches the server.
        /// </summary>
        public static AuthenticatedUser GetAuthenticatedUser(Guid dataSourceID)
        {
            return GetCurrentUserFromCache(dataSourceID);
        }

        /// <summary>
        /// Each stored version is decrypted into a Connection with the current company key and then
        /// flattened; one GetUsersHistory call supplies user names for all versions.
        /// </summary>
        public static ConnectionHistoryEntity[] GetConnectionHistories(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var histories = hubClient.GetEntryHistory(repositoryID, connectionID);

            return histories.Select(previousEntry =>
            {
                var previousConnection = ConvertEntryToConnection(dataSourceID, repositoryID, previousEntry);
                return ConvertConnectionToConnectionHistoryEntity(previousEntry, previousConnection, users);
            }).ToArray();
        }

        /// <summary>
        /// Same conversion as GetConnectionHistories, for the single version number fetched
        /// directly from the server.
        /// </summary>
        public static ConnectionHistoryEntity GetConnectionHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, int version)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var previousEntry = hubClient.GetEntryHistoryVersion(repositoryID, connectionID, version);
            var previousConnection = ConvertEntryToConnection(dataSourceID, repositoryID, previousEntry);
            return ConvertConnectionToConnectionHistoryEntity(previousEntry, previousConnection, users);
        }

        /// <summary>
        /// This overload keeps the given connection ID on each log, while GetVaultLogs gives each
        /// log a new random ConnectionID.
        /// </summary>
        public static ConnectionLogEntity[] GetConnectionLogs(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var logs = hubClient.GetEntryLogs(repositoryID, connectionID);

            return logs.Select(log => ConvertLogToConnectionLogEntity(log, repositoryID, connectionID, users)).ToArray();
        }

        /// <summary>
        /// One PasswordHistory per stored version, with the version number as ItemID and the
        /// password taken from each decrypted version by ConnectionManager.ExtractPassword; First
        /// throws InvalidOperationException when a modifier ID is missing from the user history.
        /// </summary>
        public static PasswordHistory[] GetConnectionPasswordHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var histories = hubClient.GetEntryHistory(repositoryID, connectionID);

            return histories.Select(history =>
            {
                var previousConnection = ConvertEntryToConnection(dataSourceID, repositoryID, history);

                return new PasswordHistory
                {
                    IsRevealed = false,
                    ItemID = history.Metadata.Version.ToString(),
                    LoggedModifiedBy = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Name,
                    ModifiedDateTime = history.Audit.ModifiedDate.ToLocalTime(),
                    Password = ConnectionManager.ExtractPassword(previousConnection, true)
                };
            }).ToArray();
        }

        /// <summary>
        /// Builds the full list for a vault: regular entries get permissions, audit names and
        /// prepared secrets, then every entry template from the server is appended, and a root
        /// connection is created when none is present.
        /// </summary>
        public static Connection[] GetConnections(Guid dataSourceID, Guid repositoryID)
        {
            var hubClient = GetClient(dataSourceID);
            // The user comes from the cache, while groups, the vault and user histories are
            // fetched from the server on every call.
            var user = GetAuthenticatedUser(dataSourceID);
            var groups = GetGroups(dataSourceID);
            var vault = GetVault(dataSourceID, repositoryID);
            // Permissions are computed once for the vault and then applied to each regular entry
            // and to a created root.
            var vaultPermissions = GetVaultPermissions(vault, user, groups);
            var userHistories = hubClient.GetUsersHistory().ToList();
            // Users with CanAccessOffline read the offline variant of the vault's entries; all
            // others read the normal list.
            var entries = user.CanAccessOffline ? hubClient.GetOfflineVaultEntries(repositoryID) : hubClient.GetEntries(repositoryID);
            var templateEntries = hubClient.GetEntryTemplates();
            var connections = new List<Connection>();

            foreach (var entry in entries)
            {
                var connection = ConvertEntryToConnection(dataSourceID, repositoryID, entry);
                ApplyPermissionsToConnection(connection, user, vaultPermissions);
                ApplyAuditToConnection(entry, connection, userHistories);
                connection.PrepareSensitives();
                connection.PreparePasswords();
                connections.Add(connection);
            }

            // Templates come from a server-wide list, yet each is converted with this repositoryID
            // and gets no permissions applied.
            foreach (var templateEntry in templateEntries)
            {
                var templateConnection = ConvertEntryToConnection(dataSourceID, repositoryID, templateEntry);
                ApplyAuditToConnection(templateEntry, templateConnection, userHistories);
                // Unlike regular entries, template secrets are decrypted at once with the plain
                // keys carried in their own metadata.
                ResolveEntryTemplateSensitivesAndPasswords(templateEntry, templateConnection);
                connections.Add(templateConnection);
            }

            // The root check covers every collected connection, templates included.
            if (!connections.Exists(c => c.ConnectionType == ConnectionType.Root))
            {
                var rootConnection = Connection.CreateRoot();
                // DataVersion equals the length of MigrationConnectionService.Actions; with twelve
                // actions the new root starts at DataVersion 12.
                rootConnection.Root.DataVersion = MigrationConnectionService.Actions.Length;

                ApplyPermissionsToConnection(rootConnection, user, vaultPermissions);
                connections.Add(rootConnection);

                // The created root is saved only when the user may add entries; otherwise it lives
                // only in the returned array and is built again on each call.
                if (vaultPermissions.AddEntries)
                {
                    // The conversion inside SaveConnection works on this same rootConnection
                    // object, which is already in the list being returned.
                    SaveConnection(dataSourceID, repositoryID, rootConnection);
                }
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Builds a new UserEntity from the cached user on every call.
        /// </summary>
        public static UserEntity GetCurrentUser(Guid dataSourceID)
        {
            return ConvertUserToUserEntity(GetCurrentUserFromCache(dataSourceID));
        }

        /// <summary>
        /// No active shared vault gives null; otherwise the first vault in the order the server
        /// listed them.
        /// </summary>
        public static RepositoryEntity GetDefaultRepository(Guid dataSourceID)
        {
            var vaults = GetActiveSharedVaults(dataSourceID);

            if (vaults == null || vaults.Length == 0)
            {
                return null;
            }

            return vaults[0];
        }

        /// <summary>
        /// Deleted entries are not decrypted; only their clear name, ID and audit data are mapped.
        /// </summary>
        public static ConnectionHistoryEntity[] GetDeletedEntries(Guid dataSourceID, Guid repositoryID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var deletedEntries = hubClient.GetDeletedEntries(repositoryID);

            return deletedEntries.Select(de => ConvertDeletedEntryToConnectionHistoryEntry(de, repositoryID, users)).ToArray();
        }

        /// <summary>
        /// Fetched on each call; GetConnections passes the result to GetVaultPermissions for the
        /// group merge.
        /// </summary>
        public static ICollection<Group> GetGroups(Guid dataSourceID)
        {
            return GetClient(dataSourceID).GetGroups();
        }

        /// <summary>
        /// The page body is the whole ConnectionHandbookPage JSON encrypted with the company key,
        /// as written by UpdateHandbookPage.
        /// </summary>
        public static ConnectionHandbookPage GetHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID)
        {
            var handbook = GetClient(dataSourceID).GetHandbookPage(repositoryID, connectionID, handbookPageID);
            return JsonManager.LoadObjectFromString<ConnectionHandbookPage>(Managed.DecryptWithKeyAsUtf8String(handbook.Data, GetCompanyKey(dataSourceID)));
        }

        /// <summary>
        /// Version 1 is labelled "i" and every later version "u"; every version is marked
        /// revertable.
        /// </summary>
        public static ConnectionHandbookPageHistory[] GetHandbookPageHistories(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var histories = hubClient.GetHandbookPageHistories(repositoryID, connectionID, handbookPageID);

            return histories.Select(history =>
            {
                var createChangeItem = new ConnectionHandbookPageHistory
                {
                    ConnectionID = connectionID.ToString(),
                    ConnectionHandbookPageID = handbookPageID.ToString(),
                    Version = history.Version,
                    Name = history.Name,
                    HistoryType = history.Version == 1 ? "i" : "u",
                    IsRevertable = true,
                    ModifiedDate = history.Audit.ModifiedDate.ToLocalTime()
                };

                // Both user-name fields get the modifier's email; First throws
                // InvalidOperationException when that user is absent from the history list.
                createChangeItem.ModifiedUsername =
                    createChangeItem.ModifiedLoggedUsername = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Email;

                // The decrypted text is the full page JSON; it is then replaced by just that
                // page's own Data field.
                createChangeItem.Data = Managed.DecryptWithKeyAsUtf8String(history.Data, GetCompanyKey(dataSourceID));
                createChangeItem.Data = JsonManager.LoadObjectFromString<ConnectionHandbookPage>(createChangeItem.Data).Data;

                return createChangeItem;
            }).ToArray();
        }

        /// <summary>
        /// Lazy in the same way as GetAttachments: each page is decrypted with the company key read
        /// when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<ConnectionHandbookPage> GetHandbookPages(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var handbookPages = GetClient(dataSourceID).GetHandbookPages(repositoryID, connectionID);
            return handbookPages.Select(handbookPage => Managed.DecryptWithKeyAsUtf8String(handbookPage.Data, GetCompanyKey(dataSourceID))).Select(JsonManager.LoadObjectFromString<ConnectionHandbookPage>);
        }

        /// <summary>
        /// Uses a separate client pointed at the login authority from CloudManager rather than the
        /// hub host, authenticated with the same web authentication; Connect saves the result for
        /// offline unlocking.
        /// </summary>
        public static EncryptionContext GetLucidEncryptionContext(HubConnectionDataSource dataSource)
        {
            var loginParameters = CloudManager.GetLoginParameters();
            var handler = new HubClientDelegate(dataSource.WebAuthentication);
            var httpClient = new HttpClient(handler);
            var lucidClient = new LucidClient(loginParameters.Authority, httpClient);

            return lucidClient.ApiV1AccountEncryptionContext();
        }

        /// <summary>
        /// Walks every stored version and keeps only those whose password list has an item with the
        /// given ID, so versions from before the item existed are skipped.
        /// </summary>
        public static PasswordHistory[] GetPasswordListPasswordHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, string passwordListItemId)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var histories = hubClient.GetEntryHistory(repositoryID, connectionID);

            ICollection<PasswordHistory> passwordHistories = new List<PasswordHistory>();

            foreach (var history in histories)
            {
                var connection = ConvertEntryToConnection(dataSourceID, repositoryID, history);
                var passwordListItem = connection.Credentials.PasswordList.FirstOrDefault(item => item.Id == passwordListItemId);

                if (passwordListItem != null)
                {
                    var passwordHistory = new PasswordHistory();
                    passwordHistory.IsRevealed = false;
                    passwordHistory.ItemID = history.Metadata.Version.ToString();
                    passwordHistory.LoggedModifiedBy = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Name;
                    passwordHistory.ModifiedDateTime = history.Audit.ModifiedDate;
                    // The value is the item's password as stored in that version; it is not passed
                    // through ResolvePasswords here.
                    passwordHistory.Password = passwordListItem?.Password;
                    passwordHistories.Add(passwordHistory);
                }

            }

            return passwordHistories.ToArray();
        }

        /// <summary>
        /// Maps each server template to a Custom-mode generator configuration; null minimum counts
        /// become 0, so a template with MinDigitCharCount null yields DigitsMin 0. The mapping runs
        /// lazily on enumeration.
        /// </summary>
        public static IEnumerable<PasswordConfiguration> GetPasswordTemplates(Guid dataSourceID)
        {
            var templates = GetClient(dataSourceID).GetPasswordTemplates();
            return templates.Select(template => new PasswordConfiguration
            {
                ID = template.Id.ToString(),
                Name = template.Name,
                Length = template.MinPasswordLength,
                IncludeLowerCase = template.LowercaseCharUsage,
                LowerCaseMin = template.MinLowercaseLetterCount.GetValueOrDefault(),
                IncludeUpperCase = template.UppercaseCharUsage,
                UpperCaseMin = template.MinUppercaseLetterCount.GetValueOrDefault(),
                IncludeDigits = template.DigitCharUsage,
                DigitsMin = template.MinDigitCharCount.GetValueOrDefault(),
                CustomCharacters = template.CustomChars,
                CustomCharactersMin = template.MinCustomCharCount.GetValueOrDefault(),
                ExcludeCharacters = template.ExcludedChars,
                Symbols = template.MinSymbolCharCount.GetValueOrDefault(),
                Mode = PasswordGeneratorMode.Custom
            });
        }

        /// <summary>
        /// Sorts newest first and keeps at most Options.MRUMaxItem entries; with 25 stored and a
        /// limit of 10, only the 10 most recent are decrypted into connections.
        /// </summary>
        public static List<MRUConnection> GetRecentlyUsed(Guid dataSourceID, Guid userID)
        {
            var hubClient = GetClient(dataSourceID);
            var recentEntries = hubClient.GetUserRecentEntries(userID).ToList();

            // Comparing b before a gives descending date order.
            recentEntries.Sort((a, b) => DateTime.Compare(b.Date.ToLocalTime(), a.Date.ToLocalTime()));

            return recentEntries.Take(OptionManager.Options.MRUMaxItem).Select(recentEntry => ConvertRecentEntryToMRUConnection(dataSourceID, recentEntry)).ToList();
        }

        public static ServerConfiguration GetServerConfiguration(Guid dataSourceId)
        {
            return GetClient(dataSourceId).GetServerConfiguration();
        }

        public static SystemSettings GetSystemSettings(Guid dataSourceId)
        {
            return GetClient(dataSourceId).GetSystemSettings();
        }

        /// <summary>
        /// Each override is decrypted lazily on enumeration, and its ConnectionID is taken from the
        /// server record, not from the decrypted JSON.
        /// </summary>
        public static IEnumerable<BaseConnectionOverride> GetUserConnectionOverrides(Guid dataSourceID)
        {
            var client = GetClient(dataSourceID);
            var user = GetCurrentUserFromCache(dataSourceID);
            var entryOverrides = client.GetUserEntryOverrides(user.Id);

            return entryOverrides.Select(eo => ConvertEntryOverrideToConnectionOverride(dataSourceID, eo));
        }

        /// <summary>
        /// Fetched from the server on every call, unlike the cached current user.
        /// </summary>
        public static IEnumerable<UserEntity> GetUsers(Guid dataSourceID)
        {
            return GetClient(dataSourceID).GetUsers().Select(ConvertUserToUserEntity);
        }

        public static Vault GetVault(Guid dataSourceId, Guid currentRepositoryID)
        {
            return GetClient(dataSourceId).GetVault(currentRepositoryID);
        }

        /// <summary>
        /// Vault logs belong to no single connection, so the Guid.Empty overload gives each log
        /// entity a new random ConnectionID.
        /// </summary>
        public static ConnectionLogEntity[] GetVaultLogs(Guid dataSourceID, Guid repositoryID)
        {
            var hubClient = GetClient(dataSourceID);
            var users = hubClient.GetUsersHistory();
            var logs = hubClient.GetVaultLogs(repositoryID);

            return logs.Select(log => ConvertLogToConnectionLogEntity(log, repositoryID, users)).ToArray();
        }

        /// <summary>
        /// Reflects only the key cache, not whether a client exists; after ConnectOffline this is
        /// true with no client cached.
        /// </summary>
        public static bool HasHubKey(Guid dataSourceID)
        {
            return GetCompanyKey(dataSourceID) != null;
        }

        /// <summary>
        /// GetClient sits outside the try, so its 401 ApiException is not handled here; only the
        /// server's ApiException is handled, with a message for 403 or 500 and a null return.
        /// </summary>
        public static AuthenticationResult PreLogin(HubConnectionDataSource dataSource)
        {
            var client = GetClient(dataSource.ID);
            try
            {
                return client.PreLogin();
            }
            catch (ApiException ex)
            {
                HandlePreLoginException(ex);
                return null;
            }
        }

        /// <summary>
        /// Templates carry their sensitive and password keys as plain Base64 in their metadata, so
        /// secrets are decrypted in place with no server round trip; a null key makes
        /// Convert.FromBase64String throw ArgumentNullException.
        /// </summary>
        public static void ResolveEntryTemplateSensitivesAndPasswords(Entry entry, Connection connection)
        {
            var sensitiveKey = Convert.FromBase64String(entry.Metadata.SensitiveKey);
            connection.DecryptSensitives(sensitiveKey);

            var passwordKey = Convert.FromBase64String(entry.Metadata.PasswordKey);
            connection.DecryptPasswords(passwordKey);
        }

        /// <summary>
        /// A plain value is returned untouched; an encrypted one is decrypted with the password key
        /// of the entry named by the property's SourceRepositoryId and SourceConnectionId.
        /// </summary>
        public static string ResolvePassword(Guid dataSourceID, string password)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(password);

            if (!sensitiveProperty.IsEncrypted())
            {
                return password;
            }

            // Guid.Parse throws when these IDs are null or not GUID strings.
            var sourceRepositoryId = Guid.Parse(sensitiveProperty.SourceRepositoryId);
            var sourceConnectionId = Guid.Parse(sensitiveProperty.SourceConnectionId);

            var client = GetClient(dataSourceID);
            var passwordKeyString = client.GetEntryPasswordKey(sourceRepositoryId, sourceConnectionId);
            var passwordKey = Convert.FromBase64String(passwordKeyString.PasswordKey);

            // If decryption yields null, the still-encrypted Data string is returned instead.
            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey) ?? sensitiveProperty.Data;
        }

        /// <summary>
        /// Two passes: values copied from other entries are first decrypted with their source
        /// entries' keys, and this entry's own password key is fetched only if some password is
        /// still encrypted after that.
        /// </summary>
        public static void ResolvePasswords(Guid dataSourceID, Connection connection)
        {
            DecryptForeignPasswords(dataSourceID, connection);

            if (!connection.IsAnyPasswordEncrypted())
            {
                return;
            }

            // RepositoryID must hold a GUID string; ConvertEntryToConnection and the entry
            // conversion both set it.
            var repositoryId = Guid.Parse(connection.RepositoryID);
            var client = GetClient(dataSourceID);
            var passwordKeyString = client.GetEntryPasswordKey(repositoryId, connection.ID);
            var passwordKey = Convert.FromBase64String(passwordKeyString.PasswordKey);

            connection.DecryptPasswords(passwordKey);
        }

        /// <summary>
        /// Attachment passwords use a per-attachment key fetched from the server; a plain password
        /// is left as it is.
        /// </summary>
        public static void ResolvePasswords(Guid dataSourceID, Connection connection, AttachmentItem attachmentItem)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(attachmentItem.Password);

            if (!sensitiveProperty.IsEncrypted())
            {
                return;
            }

            var repositoryID = Guid.Parse(connection.RepositoryID);
            // The attachment's own ConnectionID is used here, not connection.ID.
            var connectionID = attachmentItem.ConnectionID;

            var client = GetClient(dataSourceID);
            var passwordKeyString = client.GetAttachmentPasswordKey(repositoryID, connectionID, attachmentItem.ID);
            var passwordKey = Convert.FromBase64String(passwordKeyString.PasswordKey);

            // Unlike ResolvePassword there is no fallback, so a null decryption result is what
            // gets stored in Password.
            attachmentItem.Password = Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey);
        }

        /// <summary>
        /// Mirror of ResolvePassword, fetching the source entry's sensitive key instead of its
        /// password key.
        /// </summary>
        public static string ResolveSensitive(Guid dataSourceId, string sensitive)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(sensitive);

            if (!sensitiveProperty.IsEncrypted())
            {
                return sensitive;
            }

            var sourceRepositoryId = Guid.Parse(sensitiveProperty.SourceRepositoryId);
            var sourceConnectionId = Guid.Parse(sensitiveProperty.SourceConnectionId);

            var client = GetClient(dataSourceId);
            var sensitiveKeyString = client.GetEntrySensitiveKey(sourceRepositoryId, sourceConnectionId);
            var sensitiveKey = Convert.FromBase64String(sensitiveKeyString.SensitiveKey);

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, sensitiveKey) ?? sensitiveProperty.Data;
        }

        /// <summary>
        /// Any Type other than Password, Normal included, goes through ResolveSensitive.
        /// </summary>
        public static string ResolveSensitiveOrPassword(Guid dataSourceID, string value)
        {
            var propertyType = Connection.LoadSensitivePropertyFromValue(value).Type;
            return propertyType != SensitivePropertyType.Password ? ResolveSensitive(dataSourceID, value) : ResolvePassword(dataSourceID, value);
        }

        /// <summary>
        /// Each save of an entry generates new keys, so an old version's values must be decrypted
        /// with that version's keys from the entry history. A plain value returns
        /// sensitiveProperty.Data, not the raw input string.
        /// </summary>
        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value, int version)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);

            if (!sensitiveProperty.IsEncrypted())
            {
                return sensitiveProperty.Data;
            }

            var repositoryID = Guid.Parse(connection.RepositoryID);
            var connectionID = connection.ID;
            var hubClient = GetClient(dataSourceID);
            byte[] dataKey;

            // Normal maps to the sensitive key; every other type, Password included, maps to the
            // password key.
            if (sensitiveProperty.Type == SensitivePropertyType.Normal)
            {
                dataKey = Convert.FromBase64String(hubClient.GetEntryHistorySensitiveKey(repositoryID, connectionID, version).SensitiveKey);
            }
            else
            {
                dataKey = Convert.FromBase64String(hubClient.GetEntryHistoryPasswordKey(repositoryID, connectionID, version).PasswordKey);
            }

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, dataKey);
        }

        /// <summary>
        /// Same as the versioned overload but with the entry's current keys; source IDs on the
        /// property are not consulted, only the given connection's keys.
        /// </summary>
        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);

            if (!sensitiveProperty.IsEncrypted())
            {
                return sensitiveProperty.Data;
            }

            var repositoryID = Guid.Parse(connection.RepositoryID);
            var connectionID = connection.ID;
            var hubClient = GetClient(dataSourceID);
            byte[] dataKey;

            if (sensitiveProperty.Type == SensitivePropertyType.Normal)
            {
                dataKey = Convert.FromBase64String(hubClient.GetEntrySensitiveKey(repositoryID, connectionID).SensitiveKey);
            }
            else
            {
                dataKey = Convert.FromBase64String(hubClient.GetEntryPasswordKey(repositoryID, connectionID).PasswordKey);
            }

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, dataKey);
        }

        /// <summary>
        /// Same two-pass pattern as ResolvePasswords, for Normal-type properties.
        /// </summary>
        public static void ResolveSensitives(Guid dataSourceID, Connection connection)
        {
            DecryptForeignSensitives(dataSourceID, connection);

            if (!connection.IsAnySensitiveEncrypted())
            {
                return;
            }

            var repositoryID = Guid.Parse(connection.RepositoryID);
            // This lookup uses connection.DataSourceID, while the foreign pass above used the
            // dataSourceID argument.
            var hubClient = GetClient(connection.DataSourceID);
            var sensitiveKeyString = hubClient.GetEntrySensitiveKey(repositoryID, connection.ID);
            var sensitiveKey = Convert.FromBase64String(sensitiveKeyString.SensitiveKey);

            connection.DecryptSensitives(sensitiveKey);
        }

        /// <summary>
        /// Any status below 400 counts as success, so 200 and 204 both give true.
        /// </summary>
        public static bool RestoreDeletedEntry(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var response = GetClient(dataSourceID).RestoreDeletedEntry(repositoryID, connectionID);
            return response.StatusCode < 400;
        }

        public static void RestoreEntry(Guid dataSourceID, Guid repositoryID, Guid connectionID, int version)
        {
            GetClient(dataSourceID).RestoreEntry(repositoryID, connectionID, version);
        }

        /// <summary>
        /// When file bytes are given, they are encrypted with a fresh data key that is stored
        /// wrapped by the company key. With no data an empty array is uploaded, the metadata keeps
        /// the item's existing size and file name, and no DataKey or MimeType is set.
        /// </summary>
        public static void SaveAttachment(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid attachmentID, AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            var attachement = new Attachment();
            attachement.Metadata = new AttachmentMetadata();

            attachement.Id = attachmentItem.ID;
            attachement.Metadata.Name = attachmentItem.Title;
            attachement.Metadata.FileSize = attachmentItem.Size;
            attachement.Metadata.Filename = attachmentItem.Filename;

            var attachmentData = new byte[0];

            if ((data != null) && (data.Length > 0))
            {
                // The item itself is updated too, so its new Size and Filename are serialized into
                // the encrypted Data below.
                attachmentItem.Size = data.Length;
                attachmentItem.Filename = Path.GetFileName(fileName);
                attachement.Metadata.FileSize = attachmentItem.Size;
                attachement.Metadata.Filename = attachmentItem.Filename;
                attachement.Metadata.MimeType = FileManager.GetMIMEType(attachmentItem.Filename);

                // Cannot use data key from connection because its encrypted in attachement
                var dataKey = Managed.GenerateKey(32);

                // The data key is stored in the metadata wrapped by the company key and Base64
                // encoded, never in clear.
                var encryptedDataKey = Managed.EncryptWithKey(dataKey, GetCompanyKey(dataSourceID));
                attachement.Metadata.DataKey = Convert.ToBase64String(encryptedDataKey);

                attachmentData = Managed.EncryptWithKey(data, dataKey);
            }

            // A password that already validates as ciphertext is kept; otherwise it is encrypted
            // with a new password key placed in the metadata and replaced by a Password-type
            // SensitiveProperty JSON wrapper.
            if (!Utils.ValidateHeaderFromBase64(attachmentItem.Password, DataType.Ciphertext))
            {
                var passwordKey = Managed.GenerateKey(32);
                attachement.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);

                var encryptedPassword = Managed.EncryptWithKeyAsBase64String(attachmentItem.Password, passwordKey);
                var sensitiveProperty = new SensitiveProperty
                {
                    Data = encryptedPassword,
                    Type = SensitivePropertyType.Password
                };

                attachmentItem.Password = JsonManager.SaveObjectToString(sensitiveProperty);
            }

            // The item JSON, wrapped password included, becomes Data and is then encrypted with
            // the company key.
            attachement.Data = JsonManager.SaveObjectToString(attachmentItem);
            attachement.Data = Managed.EncryptWithKeyAsBase64String(attachement.Data, GetCompanyKey(dataSourceID));

            GetClient(dataSourceID).PutAttachment(repositoryID, connectionID, attachmentItem.ID, attachement, attachmentData);
        }

        /// <summary>
        /// Each save resolves the current secrets through the server keys and then re-encrypts them
        /// with newly generated keys. Always returns true; failures reach the caller only as
        /// exceptions.
        /// </summary>
        public static bool SaveConnection(Guid dataSourceID, Guid repositoryID, Connection toSave)
        {
            var connectionEntry = ConvertConnectionToEntry(dataSourceID, repositoryID, toSave, excludeSensitivesOrPasswords: false);
            GetClient(dataSourceID).PutEntry(repositoryID, toSave.ID, connectionEntry);

            return true;
        }

        public static string SavePasswordTemplate(Guid dataSourceID, Guid templateID, PasswordConfiguration passwordConfiguration)
        {
            GetClient(dataSourceID).PutPasswordTemplate(templateID, ConvertPasswordConfigurationToPasswordTemplate(passwordConfiguration));
            return passwordConfiguration.ID;
        }

        /// <summary>
        /// Converted with Guid.Empty as repository, so the stored JSON carries the empty GUID as
        /// RepositoryID; the generated keys stay in the template metadata, which GetConnections
        /// later uses to decrypt templates.
        /// </summary>
        public static bool SaveTemplate(Guid dataSourceID, Connection toSave)
        {
            var connectionEntry = ConvertConnectionToEntry(dataSourceID, Guid.Empty, toSave, excludeSensitivesOrPasswords: false);
            var templateEntry = new EntryTemplate
            {
                Audit = connectionEntry.Audit,
                Data = connectionEntry.Data,
                Id = connectionEntry.Id,
                Metadata = connectionEntry.Metadata
            };

            // The keys in connectionEntry's metadata are reused right after the PUT to decrypt
            // toSave back in place.
            GetClient(dataSourceID).PutEntryTemplate(toSave.ID, templateEntry);

            // We are not sure where the template will be saved yet, we need to update the sensitives and passwords for move and copy to other vault. 
            ResolveEntryTemplateSensitivesAndPasswords(connectionEntry, toSave);

            return true;
        }

        /// <summary>
        /// Sends one MoveEntry request per connection in array order; if a request throws, the loop
        /// stops and the moves already sent stay done.
        /// </summary>
        public static void TransferConnectionsRemotely(Guid dataSourceID, Connection[] connectionsToTransfer, Guid sourceRepositoryID, Guid destinationRepositoryID)
        {
            var hubClient = GetClient(dataSourceID);

            foreach (var connectionToTransfer in connectionsToTransfer)
            {
                // The destination entry's secrets are resolved against the source vault, while its
                // encrypted JSON records the destination vault as RepositoryID.
                var moveRequest = new MoveRequest()
                {
                    SourceVaultId = sourceRepositoryID,
                    SourceEntryId = connectionToTransfer.ID,
                    DestinationVaultId = destinationRepositoryID,
                    DestinationEntry = ConvertConnectionToEntryForTransfer(dataSourceID, sourceRepositoryID, destinationRepositoryID, connectionToTransfer, excludeSensitivesOrPasswords: false)
                };

                hubClient.MoveEntry(moveRequest);
            }
        }

        /// <summary>
        /// The whole page object is serialized and encrypted with the company key, while Name is
        /// also sent in clear; Guid.Parse throws if handbook.ID is not a GUID string.
        /// </summary>
        public static void UpdateHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            var handbookPage = new HandbookPage();
            handbookPage.Id = Guid.Parse(handbook.ID);
            handbookPage.Name = handbook.Name;
            handbookPage.Data = JsonManager.SaveObjectToString(handbook);
            handbookPage.Data = Managed.EncryptWithKeyAsBase64String(handbookPage.Data, GetCompanyKey(dataSourceID));

            GetClient(dataSourceID).PutHandbookPage(repositoryID, connectionID, handbookPage.Id, handbookPage);
        }

        /// <summary>
        /// Unknown creator or modifier IDs give null names here rather than an exception, unlike
        /// the history converters that use First.
        /// </summary>
        private static void ApplyAuditToConnection(Entry entry, Connection connection, ICollection<UserHistory> histories)
        {
            connection.CreatedBy = histories.FirstOrDefault(u => u.Id.Equals(entry.Audit.CreatedBy))?.Name;
            connection.CreationDateTime = entry.Audit.CreatedDate;
            connection.UpdatedBy = histories.FirstOrDefault(u => u.Id.Equals(entry.Audit.ModifiedBy))?.Name;
            connection.UpdateDateTime = entry.Audit.ModifiedDate;
        }

        /// <summary>
        /// Replaces any permissions with an explicit list for this single user, each right
        /// authorized or forbidden from the vault permissions; ConnectionOpen, FullControl and
        /// AllowLogging are always authorized and ConnectionProtected always forbidden.
        /// </summary>
        private static void ApplyPermissionsToConnection(Connection connection, User user, VaultPermission permissions)
        {
            connection.Security.RoleOverride = SecurityRoleOverride.Yes;
            connection.Security.ViewOverride = SecurityRoleOverride.Inherited;
            // Offline access follows the user's CanAccessOffline flag, not a vault setting.
            connection.Security.AllowOffline = user.CanAccessOffline ? AllowOffline.Yes : AllowOffline.No;

            // EditEntries also governs move or copy, drag and specific execution, and
            // ManageDocumentation governs RemoteManagement.
            connection.Security.Permissions = new[]
            {
                CreateAPermission(SecurityRoleRight.AllowLogging, can: true, userID: user.Id),
                CreateAPermission(SecurityRoleRight.Add, can: permissions.AddEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.ViewHistory, can: permissions.ViewEntryHistory, userID: user.Id),
                CreateAPermission(SecurityRoleRight.Delete, can: permissions.DeleteEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.Edit, can: permissions.EditEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.AttachmentManage, can: permissions.ManageAttachments, userID: user.Id),
                CreateAPermission(SecurityRoleRight.MoveCopyToDataStore, can: permissions.EditEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.RemoteManagement, can: permissions.ManageDocumentation, userID: user.Id),
                CreateAPermission(SecurityRoleRight.ConnectionProtected, can: false, userID: user.Id),
                CreateAPermission(SecurityRoleRight.Drag, can: permissions.EditEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.PublicExecution, can: permissions.ExecuteEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.FullControl, can: true, userID: user.Id),
                CreateAPermission(SecurityRoleRight.ConnectionOpen, can: true, userID: user.Id),
                CreateAPermission(SecurityRoleRight.CredentialsView, can: permissions.ViewPassword, userID: user.Id),
                CreateAPermission(SecurityRoleRight.CredentialsHistory, can: permissions.ViewPasswordHistory, userID: user.Id),
                CreateAPermission(SecurityRoleRight.ExportVault, can: permissions.ExportEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.ConnectionExecuteSpecific, can: permissions.EditEntries, userID: user.Id),
                CreateAPermission(SecurityRoleRight.EventViewer, can: permissions.ViewActivityLogs, userID: user.Id)
            };
        }

        /// <summary>
        /// Serialize to JSON, encode as UTF-8, encrypt with the company key, then Base64;
        /// ConvertEntryOverrideToConnectionOverride undoes these steps in reverse order.
        /// </summary>
        private static EntryOverride ConvertConnectionOverrideToEntryOverride(Guid dataSourceID, Guid repositoryId, BaseConnectionOverride connectionOverride)
        {
            var companyKey = GetCompanyKey(dataSourceID);
            var serialized = JsonManager.SaveObjectToString(connectionOverride);
            var encrypted = Managed.EncryptWithKey(Utils.StringToUtf8ByteArray(serialized), companyKey);
            var encoded = Utils.EncodeToBase64String(encrypted);

            return new EntryOverride()
            {
                Data = encoded,
                EntryId = connectionOverride.ConnectionID,
                VaultId = repositoryId
            };
        }

        /// <summary>
        /// HistoryType is "i" when the created and modified dates are equal, else "u"; both
        /// user-name fields get the modifier's display name, and First throws if that user is
        /// missing.
        /// </summary>
        private static ConnectionHistoryEntity ConvertConnectionToConnectionHistoryEntity(Entry previousEntry, Connection connection, ICollection<UserHistory> users)
        {
            var connectionHistoryEntity = new ConnectionHistoryEntity
            {
                ID = previousEntry.Metadata.Version,
                HistoryType = previousEntry.Audit.CreatedDate == previousEntry.Audit.ModifiedDate ? "i" : "u",

                ConnectionID = connection.ID,
                RepositoryID = Guid.Parse(connection.RepositoryID),

                ConnectionType = (int)connection.ConnectionType,
                ConnectionSubType = connection.ConnectionSubType,

                GroupName = connection.Group,
                Name = connection.Name,
                CreationDate = connection.CreationDateTime,
                Description = connection.Description,

                ModifiedDate = previousEntry.Audit.ModifiedDate.ToLocalTime(),
                ModifiedUsername = users.First(u => u.Id.Equals(previousEntry.Audit.ModifiedBy)).Name,
                ModifiedLoggedUserName = users.First(u => u.Id.Equals(previousEntry.Audit.ModifiedBy)).Name,

                Data = SerializationManager.SaveObjectToString(connection)
            };

            return connectionHistoryEntity;
        }

        /// <summary>
        /// Plain save path: with no destination vault, RepositoryID stays the given vault.
        /// </summary>
        private static Entry ConvertConnectionToEntry(Guid dataSourceID, Guid repositoryID, Connection connection, bool excludeSensitivesOrPasswords)
        {
            return ConvertConnectionToEntryForTransfer(dataSourceID, repositoryID, null, connection, excludeSensitivesOrPasswords);
        }

        /// <summary>
        /// Mutates the passed connection: RepositoryID is overwritten, role override and
        /// permissions are cleared before serialization, and, when secrets are included, they are
        /// re-encrypted with fresh keys.
        /// </summary>
        private static Entry ConvertConnectionToEntryForTransfer(Guid dataSourceID, Guid sourceRepositoryID, Guid? destinationRepositoryId, Connection connection, bool excludeSensitivesOrPasswords)
        {
            // RepositoryID is set to the source first so ResolveSensitives and ResolvePasswords
            // can parse it when fetching this entry's current keys.
            connection.RepositoryID = sourceRepositoryID.ToString();
            connection.Security.RoleOverride = 0;
            connection.Security.Permissions = new ConnectionPermission[0];

            var entry = new Entry();
            entry.Id = connection.ID;
            entry.Metadata = new EntryMetadata();
            entry.Metadata.Name = connection.Name;
            entry.Metadata.Description = connection.Description;

            // Resolve must run before encrypt: values still under the old server-held keys are
            // decrypted first, then everything is encrypted under new keys whose Base64 goes into
            // the metadata.
            if (!excludeSensitivesOrPasswords)
            {
                ResolveSensitives(dataSourceID, connection);
                var sensitiveKey = Managed.GenerateKey(32);
                connection.EncryptSensitives(sensitiveKey);
                entry.Metadata.SensitiveKey = Convert.ToBase64String(sensitiveKey);

                ResolvePasswords(dataSourceID, connection);
                var passwordKey = Managed.GenerateKey(32);
                connection.EncryptPasswords(passwordKey);
                entry.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);
            }

            // Only the serialized JSON gets the destination ID; the keys were already resolved
            // against the source above.
            if (destinationRepositoryId != null)
            {
                connection.RepositoryID = destinationRepositoryId.ToString();
            }
            
            var data = JsonManager.SaveObjectToString(connection);
            // Name and description stay in clear in the metadata; the full connection JSON is
            // encrypted with the company key.
            entry.Data = Managed.EncryptWithKeyAsBase64String(data, GetCompanyKey(dataSourceID));

            return entry;
        }

        /// <summary>
        /// The int ID is derived from EntryId.GetHashCode(); ConnectionType is set to 0,
        /// ModifiedUsername gets the modifier's name and ModifiedLoggedUserName the email.
        /// </summary>
        private static ConnectionHistoryEntity ConvertDeletedEntryToConnectionHistoryEntry(DeletedEntry deletedEntry, Guid repositoryId, ICollection<UserHistory> users)
        {
            var modifiedBy = users.First(u => u.Id.Equals(deletedEntry.Audit.ModifiedBy));
            
            return new ConnectionHistoryEntity
            {
                ID = deletedEntry.EntryId.GetHashCode(),
                HistoryType = "d",
                ConnectionID = deletedEntry.EntryId,
                RepositoryID = repositoryId,
                Name = deletedEntry.Name,
                ConnectionType = 0,
                CreationDate = deletedEntry.Audit.CreatedDate,
                ModifiedUsername = modifiedBy.Name,
                ModifiedLoggedUserName = modifiedBy.Email,
                ModifiedDate = deletedEntry.Audit.ModifiedDate
            };
        }

        /// <summary>
        /// Reverse of ConvertConnectionOverrideToEntryOverride; the server record's EntryId
        /// overwrites whatever ConnectionID the JSON held.
        /// </summary>
        private static BaseConnectionOverride ConvertEntryOverrideToConnectionOverride(Guid dataSourceID, EntryOverride entryOverride)
        {
            var companyKey = GetCompanyKey(dataSourceID);
            var clearTextJson = Utils.ByteArrayToUtf8String(Managed.DecryptWithKey(Utils.Base64StringToByteArray(entryOverride.Data), companyKey));
            var unserialized = JsonManager.LoadObjectFromString<BaseConnectionOverride>(clearTextJson);
            unserialized.ConnectionID = entryOverride.EntryId;

            return unserialized;
        }

        /// <summary>
        /// Decrypts the entry JSON with the company key, then overwrites RepositoryID and ID from
        /// the call arguments and entry instead of keeping the values in the JSON.
        /// </summary>
        private static Connection ConvertEntryToConnection(Guid dataSourceID, Guid repositoryID, Entry entry)
        {
            var companyKey = GetCompanyKey(dataSourceID);
            var data = Managed.DecryptWithKeyAsUtf8String(entry.Data, companyKey);
            var connection = JsonManager.LoadObjectFromString<Connection>(data);
            connection.RepositoryID = repositoryID.ToString();
            connection.ID = entry.Id;

            // Keep the key encrypted when copying with same data source
            connection.Hub.EncryptedPasswordKey = EncryptHubConnectionKey(dataSourceID, entry.Metadata.PasswordKey);
            // Both plain Base64 metadata keys are wrapped with the company key before being kept
            // on the object; a missing key gives null.
            connection.Hub.EncryptedSensitiveKey = EncryptHubConnectionKey(dataSourceID, entry.Metadata.SensitiveKey);

            return connection;
        }

        /// <summary>
        /// Vault-level overload: passing Guid.Empty makes the detailed overload assign a new random
        /// ConnectionID.
        /// </summary>
        private static ConnectionLogEntity ConvertLogToConnectionLogEntity(Log log, Guid repositoryID, ICollection<UserHistory> users)
        {
            return ConvertLogToConnectionLogEntity(log, repositoryID, Guid.Empty, users);
        }

        private static ConnectionLogEntity ConvertLogToConnectionLogEntity(Log log, Guid repositoryID, Guid connectionId, ICollection<UserHistory> users)
        {
            var connectionLogEntity = new ConnectionLogEntity
            {
                RepositoryID = repositoryID
            };

            // Guid.Empty means no connection was given, and a fresh GUID is generated for each log
            // in that case.
            connectionLogEntity.ConnectionID = Guid.Empty.Equals(connectionId) ? Guid.NewGuid() : connectionId;
            connectionLogEntity.ID = log.Id;
            // Start and end are set to the same instant, in local time and in UTC.
            connectionLogEntity.StartDateTime = log.DateTime.ToLocalTime();
            connectionLogEntity.StartDateTimeUTC = log.DateTime;
            connectionLogEntity.EndDateTime = log.DateTime.ToLocalTime();
            connectionLogEntity.EndDateTimeUTC = log.DateTime;
            // The message is looked up as a translation and used as a composite format string, so
            // a translation "Opened {0}" with argument "Server A" gives "Opened Server A"; more
            // placeholders than arguments throws FormatException.
            connectionLogEntity.Message = string.Format(LocalizationService.Source.GetTranslation(log.Message), log.Arguments.Select(a => a).ToArray<object>());
            // First throws InvalidOperationException when the log's user ID is absent from the
            // history list.
            connectionLogEntity.Username = users.First(u => u.Id.Equals(log.UserId)).Name;
            connectionLogEntity.CanModify = false;

            return connectionLogEntity;
        }

        /// <summary>
        /// Each minimum count is sent only when its character class is enabled, else null; for
        /// example, IncludeDigits false with DigitsMin 3 gives MinDigitCharCount null. The custom
        /// minimum depends on CustomCharacters being non-empty, symbols on IncludeSpecialChar.
        /// </summary>
        private static PasswordTemplate ConvertPasswordConfigurationToPasswordTemplate(PasswordConfiguration configuration)
        {
            var template = new PasswordTemplate
            {
                Id = Guid.Parse(configuration.ID),
                Name = configuration.Name,
                MinPasswordLength = configuration.Length,
                LowercaseCharUsage = configuration.IncludeLowerCase,
                MinLowercaseLetterCount = configuration.IncludeLowerCase ? configuration.LowerCaseMin : null,
                UppercaseCharUsage = configuration.IncludeUpperCase,
                MinUppercaseLetterCount = configuration.IncludeUpperCase ? configuration.UpperCaseMin : null,
                DigitCharUsage = configuration.IncludeDigits,
                MinDigitCharCount = configuration.IncludeDigits ? configuration.DigitsMin : null,
                CustomChars = configuration.CustomCharacters,
                MinCustomCharCount = string.IsNullOrEmpty(configuration.CustomCharacters) ? null : configuration.CustomCharactersMin,
                ExcludedChars = configuration.ExcludeCharacters,
                MinSymbolCharCount = configuration.IncludeSpecialChar ? configuration.Symbols : null
            };

            return template;
        }

        /// <summary>
        /// Recent entries embed a full Entry, decrypted like any vault entry with the recent
        /// entry's VaultId as repository.
        /// </summary>
        private static MRUConnection ConvertRecentEntryToMRUConnection(Guid dataSourceID, RecentEntry recentEntry)
        {
            var mruConnection = new MRUConnection(ConvertEntryToConnection(dataSourceID, recentEntry.VaultId, recentEntry.Entry));
            mruConnection.Date = recentEntry.Date.ToLocalTime();

            return mruConnection;
        }

        /// <summary>
        /// CanAdd, CanEdit, CanDelete and HasPrivateVault are always true; per-vault rights come
        /// separately from ApplyPermissionsToConnection. FullName and FirstName both get Name, and
        /// LastName is empty.
        /// </summary>
        private static UserEntity ConvertUserToUserEntity(User userToConvert)
        {
            return new UserEntity
            {
                UserAccount = new UserAccountEntity
                {
                    ID = userToConvert.Id,
                    Email = userToConvert.Email,
                    FullName = userToConvert.Name,
                    HasPrivateVault = true,
                    CreationDate = userToConvert.Audit.CreatedDate.ToLocalTime(),
                    ModifiedDate = userToConvert.Audit.ModifiedDate.ToLocalTime()
                },
                UserProfile = new UserProfileEntity
                {
                    ID = userToConvert.Id,
                    CreationDate = userToConvert.Audit.CreatedDate.ToLocalTime(),
                    UserID = userToConvert.Id,
                    FirstName = userToConvert.Name,
                    LastName = string.Empty
                },
                UserSecurity = new UserSecurityEntity
                {
                    ID = userToConvert.Id,
                    LoginEmail = userToConvert.Email,
                    Name = userToConvert.Name,
                    IsAdministrator = userToConvert.IsAdministrator,
                    CanAdd = true,
                    CanEdit = true,
                    CanDelete = true,
                    CustomSecurityEntity = new CustomSecurity
                    {
                        OfflineMode = userToConvert.CanAccessOffline ? OfflineMode.Permanent : OfflineMode.None
                    }
                }
            };
        }

        /// <summary>
        /// Each permission lists exactly one role, the user ID as a string.
        /// </summary>
        private static ConnectionPermission CreateAPermission(SecurityRoleRight right, bool can, Guid userID)
        {
            var permission = new ConnectionPermission
            {
                Override = can ? SecurityRoleOverride.Authorized : SecurityRoleOverride.Forbidden,
                Right = right,
                Roles = new[] { userID.ToString() }
            };

            return permission;
        }

        /// <summary>
        /// For each password copied from another entry, fetches that source entry's password key
        /// and writes the decrypted value back into this connection.
        /// </summary>
        private static void DecryptForeignPasswords(Guid dataSourceID, Connection connection)
        {
            foreach (var sensitive in connection.GetForeignSensitivePropertyDefinitions(SensitivePropertyType.Password))
            {
                var client = GetClient(dataSourceID);
                var sourceRepositoryId = Guid.Parse(sensitive.Value.SourceRepositoryId);
                var sourceConnectionId = Guid.Parse(sensitive.Value.SourceConnectionId);
                var dataKeyString = client.GetEntryPasswordKey(sourceRepositoryId, sourceConnectionId);
                var dataKey = Convert.FromBase64String(dataKeyString.PasswordKey);
                var value = connection.DecryptForeignSensitiveOrPassword(sensitive.Value, dataKey);

                connection.SetSensitivePropertyValueFromString(sensitive, value);
            }
        }

        /// <summary>
        /// Same as DecryptForeignPasswords for Normal-type properties, using each source entry's
        /// sensitive key.
        /// </summary>
        private static void DecryptForeignSensitives(Guid dataSourceID, Connection connection)
        {
            foreach (var sensitive in connection.GetForeignSensitivePropertyDefinitions(SensitivePropertyType.Normal))
            {
                var client = GetClient(dataSourceID);
                var sourceRepositoryId = Guid.Parse(sensitive.Value.SourceRepositoryId);
                var sourceConnectionId = Guid.Parse(sensitive.Value.SourceConnectionId);
                var dataKeyString = client.GetEntrySensitiveKey(sourceRepositoryId, sourceConnectionId);
                var dataKey = Convert.FromBase64String(dataKeyString.SensitiveKey);
                var value = connection.DecryptForeignSensitiveOrPassword(sensitive.Value, dataKey);

                connection.SetSensitivePropertyValueFromString(sensitive, value);
            }
        }

        /// <summary>
        /// Decrypt the hub connection key as Base64
        /// </summary>
        private static byte[] DecryptHubConnectionKey(Guid dataSourceID, string base64Key)
        {
            // Null or empty input returns null without reading the company key.
            if (string.IsNullOrEmpty(base64Key))
            {
                return null;
            }
            var companyKey = GetCompanyKey(dataSourceID);

            // The input is standard Base64 of the key wrapped by the company key, as produced by
            // EncryptHubConnectionKey.
            return Managed.DecryptWithKey(Utils.DecodeFromBase64(base64Key), companyKey);

        }

        /// <summary>
        /// Encrypt the hub connection key as Base64
        /// </summary>
        private static string EncryptHubConnectionKey(Guid dataSourceID, string base64Key)
        {
            // Null or empty input returns null, so an entry without a key keeps a null encrypted
            // key.
            if (string.IsNullOrEmpty(base64Key))
            {
                return null;
            }
            var companyKey = GetCompanyKey(dataSourceID);

            // The metadata key is decoded from Base64, wrapped with the company key, then encoded
            // back to Base64.
            return Managed.EncryptWithKeyAsBase64String(Utils.DecodeFromBase64(base64Key), companyKey);
        }

        /// <summary>
        /// The gate for every server call: an ID with no cached client, as after Disconnect or when
        /// only ConnectOffline ran, throws ApiException with status 401 and message
        /// "Unauthorized.".
        /// </summary>
        private static HubClient GetClient(Guid dataSourceId)
        {
            if (hubClients.ContainsKey(dataSourceId))
            {
                return hubClients[dataSourceId];
            }

            throw new ApiException("Unauthorized.", 401, string.Empty, null, null);
        }

        /// <summary>
        /// Returns null instead of throwing when no key is cached; HasHubKey and ConnectOffline
        /// rely on that null.
        /// </summary>
        private static byte[] GetCompanyKey(Guid dataSourceId)
        {
            return !companyKeys.ContainsKey(dataSourceId) ? null : companyKeys[dataSourceId];
        }

        private static AuthenticatedUser GetCurrentUserFromCache(Guid dataSourceId)
        {
            // After the first fetch, the user is served from the cache until the data source is
            // disconnected.
            if (usersCache.ContainsKey(dataSourceId))
            {
                return usersCache[dataSourceId];
            }
            else
            {
                // A failing request leaves the cache unchanged, so the next call asks the server
                // again.
                var user = GetClient(dataSourceId).GetCurrentUser();
                usersCache[dataSourceId] = user;
                return user;
            }
        }

        /// <summary>
        /// Private vaults grant everything. Shared vaults start from empty permissions merged with
        /// the user's direct entry and then with each group entry whose group contains the user;
        /// Merge decides how overlapping grants combine.
        /// </summary>
        private static VaultPermission GetVaultPermissions(Vault vault, User user, IEnumerable<Group> groups)
        {
            var permissions = new VaultPermission();

            if (vault.Type == VaultType.Private)
            {
                permissions.AllowAll();
                return permissions;
            }

            // Lookups use Guid.ToString(), the lowercase hyphenated form, so dictionary keys must
            // be in that form to match.
            if (vault.VaultPermissions.Users.ContainsKey(user.Id.ToString()))
            {
                permissions = permissions.Merge(vault.VaultPermissions.Users[user.Id.ToString()]);
            }

            foreach (var group in groups)
            {
                if (vault.VaultPermissions.Groups.ContainsKey(group.Id.ToString()) && group.UserIds.Contains(user.Id))
                {
                    permissions = permissions.Merge(vault.VaultPermissions.Groups[group.Id.ToString()]);
                }
            }

            return permissions;
        }

        /// <summary>
        /// Only status 403 and 500 show a message; any other code shows nothing, and PreLogin still
        /// returns null.
        /// </summary>
        private static void HandlePreLoginException(ApiException e)
        {
            switch (e.StatusCode)
            {
                case 403:
                {
                    // The response body is parsed case-insensitively as a ForbidResultReason name;
                    // if parsing fails, reason keeps the enum's default value and takes whichever
                    // branch matches that value.
                    Enum.TryParse(e.Response, true, out ForbidResultReason reason);

                    switch (reason)
                    {
                        case ForbidResultReason.RequiresTwoFactorAuthentication:
                            UIManager.ShowErrorMessage(UIResources.lbl2FARequiredMessage);
                            break;
                        case ForbidResultReason.UserIsDisabled:
                            UIManager.ShowErrorMessage(MsgResources.UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount);
                            break;
                        case ForbidResultReason.UserNotInvited:
                            UIManager.ShowErrorMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                            break;
                        case ForbidResultReason.OutOfLicense:
                            UIManager.ShowErrorMessage(MsgResources.YouMustDoTheInitialSetupViaTheWeb);
                            break;
                        case ForbidResultReason.IpFiltered:
                            UIManager.ShowErrorMessage(MsgResources.YourIPAddressIsNotAllowed);
                            break;
                        default:
                            UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                            break;
                    }

                    break;
                }
                case 500:
                {
                    UIManager.ShowErrorMessage(MsgResources.UnknownError);
                    break;
                }
            }
        }

        /// <summary>
        /// Dictionary.Remove does nothing for an absent ID, so Disconnect can run on a source that
        /// never connected.
        /// </summary>
        private static void RemoveClient(Guid dataSourceId)
        {
            hubClients.Remove(dataSourceId);
        }

        private static void RemoveCompanyKey(Guid dataSourceId)
        {
            companyKeys.Remove(dataSourceId);
        }

        /// <summary>
        /// Indexer assignment replaces any client already cached for the ID, so reconnecting
        /// discards the earlier client.
        /// </summary>
        private static void SetClient(Guid dataSourceId, HubClient hubClient)
        {
            hubClients[dataSourceId] = hubClient;
        }

        /// <summary>
        /// Indexer assignment overwrites any earlier key, as in a second successful DecryptHubKey
        /// for the same source.
        /// </summary>
        private static void SetCompanyKey(Guid dataSourceId, byte[] companyKey)
        {
            companyKeys[dataSourceId] = companyKey;
        }
    }
}
