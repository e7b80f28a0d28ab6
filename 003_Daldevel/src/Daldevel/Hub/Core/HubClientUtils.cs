/*
 * Converts between local Connection objects and hub vault entries. When converting to an entry, it
 * can decrypt sensitive fields with the source repository's key from the hub, re-encrypt
 * sensitives and passwords with new 32-byte keys kept in the entry metadata, then serialize the
 * connection to JSON and encrypt it with the hub key. Converting back decrypts with the hub key
 * and resets the repository and entry IDs. Other helpers list vaults, groups and user services,
 * and merge a user's vault permission with those of the user's groups. Several helpers return a
 * (value, exception) pair instead of throwing, with both null when there is no client or no token.
 */
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core.Authentication;
using Daldevel.Hub.Core.Entities;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Daldevel.Hub.Core
{
    public static class HubClientUtils
    {
        /// <summary>
        /// Every conversion writes to this one instance, so its RepositoryID always holds the vault
        /// used by the latest ConvertConnectionToEntry call.
        /// </summary>
        public static HubBusinessDataSourceService HubBusinessDataSourceService { get; set; } = new HubBusinessDataSourceService();

        /// <summary>
        /// Modifies the connection passed in: its repository ID points to the vault, its role
        /// override and permissions are cleared, and, unless excluded, its secrets are left
        /// encrypted with the new keys.
        /// </summary>
        public static Entry ConvertConnectionToEntry(HubClient hubClient, Connection connection, string vaultId, byte[] hubKey, bool excludeSensitivesOrPasswords = false)
        {
            HubBusinessDataSourceService.RepositoryID = vaultId;
            string sourceRepositoryID = connection.RepositoryID;
            connection.RepositoryID = vaultId;
            connection.Security.RoleOverride = SecurityRoleOverride.None;
            connection.Security.Permissions = new ConnectionPermission[0];

            Entry entry = new Entry()
            {
                Id = connection.ID,
                Metadata = new EntryMetadata()
                {
                    Name = connection.Name,
                    Description = connection.Description
                }
            };

            // When exclusion is requested, fields are serialized in whatever state they are
            // already in, and no keys are written to the metadata.
            if (!excludeSensitivesOrPasswords)
            {
                // ResolveSensitives looks up the key using the connection's repository ID. The
                // source repository is therefore restored for that call and then switched back to
                // the vault.
                connection.RepositoryID = sourceRepositoryID;
                ResolveSensitives(hubClient, connection);
                connection.RepositoryID = vaultId;

                // New random keys are made for each entry and stored in the metadata as base64.
                // For example, 32 bytes become a 44-character string.
                byte[] sensitiveKey = Managed.GenerateKey(32);
                connection.EncryptSensitives(sensitiveKey);
                entry.Metadata.SensitiveKey = Convert.ToBase64String(sensitiveKey);

                byte[] passwordKey = Managed.GenerateKey(32);
                connection.EncryptPasswords(passwordKey);
                entry.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);
            }

            var json = JsonManager.SaveObjectToString(connection);
            // The whole connection JSON, including the already-encrypted secret fields, is
            // encrypted again with the hub key.
            entry.Data = Managed.EncryptWithKeyAsBase64String(json, hubKey);

            return entry;
        }

        public static Connection ConvertEntryToConnection(Entry entry, Guid repositoryID, byte[] hubKey)
        {
            // The entry's Id and the caller's repositoryID replace whatever the decrypted JSON
            // contains. Secret fields stay encrypted.
            Connection connection = JsonManager.LoadObjectFromString<Connection>(Managed.DecryptWithKeyAsUtf8String(entry.Data, hubKey));
            connection.RepositoryID = repositoryID.ToString();
            connection.ID = entry.Id;
            return connection;
        }

        public static Connection GetConnectionFromHubVault(HubClient hubClient, byte[] hubKey, Guid repositoryID, Guid connectionID)
        {
            Entry entry = hubClient.GetEntry(repositoryID, connectionID);
            Connection connection = ConvertEntryToConnection(entry, repositoryID, hubKey);

            try
            {
                // ForceResolveSensitives is a static flag. It is set only around password
                // resolution and is cleared in finally, even when the hub call throws.
                Connection.ForceResolveSensitives = true;
                ResolvePasswords(hubClient, connection);
            }
            finally
            {
                Connection.ForceResolveSensitives = false;
            }

            return connection;
        }

        /// <summary>
        /// Unlike the single-entry read, passwords stay encrypted here. A decryption failure on any
        /// entry throws and stops the whole list.
        /// </summary>
        public static List<Connection> GetConnectionsFromHubVault(HubClient hubClient, byte[] hubKey, Guid repositoryID)
        {
            ICollection<Entry> entries = hubClient.GetEntries(repositoryID);
            List<Connection> connections = new List<Connection>();

            foreach (var entry in entries)
            {
                var connection = ConvertEntryToConnection(entry, repositoryID, hubKey);
                connections.Add(connection);
            }

            return connections;
        }

        public static Group[] GetGroups(HubClient hubClient)
        {
            // A null group list from the hub is passed on as null instead of an empty array.
            var groups = hubClient.GetGroups();
            if (groups == null)
            {
                return null;
            }

            return groups.ToArray();
        }

        public static async Task<(UserService[] services, Exception error)> GetPasswordHubUrls(string cloudUrl, string username, string accessToken = null)
        {
            try
            {
                if (accessToken == null)
                {
                    accessToken = LucidAuthenticationManager.LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username)?.AccessToken;
                }
                // When neither the caller nor the stored record provides a token, the result is
                // (null, null). Callers can tell this apart from a failure, which carries an
                // exception.
                if (accessToken == null)
                {
                    return (null, null);
                }

                var httpClientHandler = new HttpClientHandler()
                {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
                };

                var httpClient = new HttpClient(httpClientHandler);
                // A cloud URL ending in xyz selects the staging API base, and any other URL
                // selects production. The relative paths below resolve against this base, which
                // needs its trailing slash.
                httpClient.BaseAddress = new Uri(cloudUrl.EndsWith("xyz") ? "https://cloud.staging.example/api/" : "https://cloud.example/api/");

                var request = new HttpRequestMessage(HttpMethod.Post, "login/jwt");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var response = await httpClient.SendAsync(request);
                // The login/jwt body is a quoted JSON string, so the quotes are trimmed to get the
                // raw token id. That id is sent as the tokenId header on the next call.
                var tokenId = (await response.Content.ReadAsStringAsync()).Trim('"');

                httpClient.DefaultRequestHeaders.Add("tokenId", tokenId);
                var responseStream = await httpClient.GetStreamAsync("user-services");

                string result;
                using (var reader = new StreamReader(responseStream))
                {
                    result = reader.ReadToEnd();
                }

                // The user-services response wraps its list, and only its Data is returned.
                var data = JsonConvert.DeserializeObject<InfoMultipleDataEntity<UserService>>(result).Data;
                return (data, null);
            }
            catch(Exception ex)
            {
                return (null, ex);
            }
        }

        /// <summary>
        /// Returns null when the user has no direct entry, even if a group would grant rights.
        /// Otherwise the user's permission is merged with the permission of each group that lists
        /// the user and has an entry in the vault. For example, if the user belongs to groups A and
        /// B and only A has an entry, Merge runs once. Merge changes the object stored in the
        /// vault's dictionary. userID must be GUID text, or new Guid throws.
        /// </summary>
        public static VaultPermission GetUserVaultPermission(string userID, Group[] groups, Vault vault)
        {
            if (!vault.VaultPermissions.Users.ContainsKey(userID))
            {
                return null;
            }

            VaultPermission vaultPermission = vault.VaultPermissions.Users[userID];

            foreach (Group group in groups)
            {
                if (group.UserIds.Contains(new Guid(userID)))
                {
                    if (vault.VaultPermissions.Groups.ContainsKey(group.Id.ToString()))
                    {
                        vaultPermission.Merge(vault.VaultPermissions.Groups[group.Id.ToString()]);
                    }
                }
            }

            return vaultPermission;
        }

        public static (Vault vault, Exception e) GetVault(HubClient hubClient, Guid vaultID)
        {
            if (hubClient == null)
            {
                return (null, null);
            }

            try
            {
                Vault vault = hubClient.GetVault(vaultID);
                return (vault, null);
            }
            catch (Exception e)
            {
                return (null, e);
            }
        }

        public static (Vault[] vaults, Exception error) GetVaults(HubClient hubClient)
        {
            if (hubClient == null)
            {
                return (null, null);
            }

            try
            {
                var hubUser = hubClient.GetCurrentUser();
                var vaults = hubClient.GetVaults();

                if (hubUser != null)
                {
                    // When the current user is known, enabled company vaults are kept along with
                    // that user's own vault. When the user is unknown, only enabled company vaults
                    // are kept.
                    return (vaults.Where(v => (v.Type == VaultType.Company && v.State == VaultState.Enabled) ||
                    (v.Type == VaultType.User && v.Id == hubUser.VaultId)).ToArray(), null);
                }
                else
                {
                    return (vaults.Where(v => v.Type == VaultType.Company && v.State == VaultState.Enabled).ToArray(), null);
                }
            } catch(Exception ex) 
            {
                return (null, ex);
            }
        }

        public static void ResolvePasswords(HubClient hubClient, Connection connection)
        {
            // Returns early when no password is encrypted, which avoids a call to the hub.
            if (!connection.IsAnyPasswordEncrypted())
            {
                return;
            }

            // RepositoryID must be GUID text, or Guid.Parse throws. The key is fetched from the
            // hub for each entry.
            Guid repositoryID = Guid.Parse(connection.RepositoryID);
            byte[] passwordKey = Convert.FromBase64String(hubClient.GetEntryPasswordKey(repositoryID, connection.ID).PasswordKey);

            connection.DecryptPasswords(passwordKey);
        }

        public static void ResolveSensitives(HubClient hubClient, Connection connection)
        {
            // Returns early when no sensitive field is encrypted, which avoids a call to the hub.
            if (!connection.IsAnySensitiveEncrypted())
            {
                return;
            }

            // RepositoryID must be GUID text, or Guid.Parse throws. The hub returns the key for
            // this one entry.
            Guid repositoryID = Guid.Parse(connection.RepositoryID);
            byte[] sensitiveKey = Convert.FromBase64String(hubClient.GetEntrySensitiveKey(repositoryID, connection.ID).SensitiveKey);

            connection.DecryptSensitives(sensitiveKey);
        }
    }
}
