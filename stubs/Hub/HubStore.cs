// Part of the stand-in for the Daldevel Hub client library (Daldevel.Hub.Clients): the state of
// one Hub server, kept in a local file per host ($STUBS_DATA_DIR/hub/<host>.json, see
// Stubs.LocalData) and written after each change. A hub is made on first contact with its host the
// way a new Hub starts: its hub key, its administrator account, a shared "Default" vault and the
// account's own vault. The first user signed in by the sign-in stand-in becomes that administrator:
// the hub key is sealed to the user's public key (EncryptedHubKeys); any other user has no key, as
// one not invited.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Stubs;
using Stubs.SignIn;

namespace Daldevel.Hub.Clients
{
    internal class HubStore
    {
        private static readonly Dictionary<string, HubStore> hubs = new Dictionary<string, HubStore>(StringComparer.OrdinalIgnoreCase);

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new TupleKeysAsArrays(), ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };

        [JsonIgnore]
        public readonly object Lock = new object();
        [JsonIgnore]
        private string fileName;
        public AuthenticatedUser CurrentUser;
        public byte[] HubKey;
        /// <summary>The hub key sealed to each member's public key, by the member's sign-in id.</summary>
        public Dictionary<string, string> EncryptedHubKeys = new Dictionary<string, string>();
        public List<Group> Groups = new List<Group>();
        public Dictionary<Guid, Vault> Vaults = new Dictionary<Guid, Vault>();
        public Dictionary<Guid, Dictionary<Guid, Entry>> Entries = new Dictionary<Guid, Dictionary<Guid, Entry>>();
        public Dictionary<(Guid, Guid), List<Entry>> History = new Dictionary<(Guid, Guid), List<Entry>>();
        public Dictionary<(Guid, Guid), (DeletedEntry, Entry)> Deleted = new Dictionary<(Guid, Guid), (DeletedEntry, Entry)>();
        public Dictionary<Guid, EntryTemplate> EntryTemplates = new Dictionary<Guid, EntryTemplate>();
        public Dictionary<Guid, PasswordTemplate> PasswordTemplates = new Dictionary<Guid, PasswordTemplate>();
        public Dictionary<Guid, List<RecentEntry>> RecentEntries = new Dictionary<Guid, List<RecentEntry>>();
        public Dictionary<Guid, Dictionary<(Guid, Guid), EntryOverride>> EntryOverrides = new Dictionary<Guid, Dictionary<(Guid, Guid), EntryOverride>>();
        public Dictionary<(Guid, Guid, Guid), (Attachment, byte[])> Attachments = new Dictionary<(Guid, Guid, Guid), (Attachment, byte[])>();
        public Dictionary<(Guid, Guid, Guid), List<HandbookPageHistory>> HandbookPages = new Dictionary<(Guid, Guid, Guid), List<HandbookPageHistory>>();
        public List<(Guid vaultId, Guid entryId, Log log)> Logs = new List<(Guid, Guid, Log)>();
        public SystemSettings SystemSettings = new SystemSettings { Id = Guid.NewGuid() };
        public ServerConfiguration ServerConfiguration = new ServerConfiguration { Integration = new IntegrationConfiguration() };

        private HubStore()
        {
        }

        private HubStore(string fileName)
        {
            this.fileName = fileName;
            HubKey = new byte[32];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(HubKey);
            var now = DateTime.UtcNow;
            var userId = Guid.NewGuid();
            CurrentUser = new AuthenticatedUser
            {
                Id = userId,
                Name = "Administrator",
                Email = string.Empty,
                IsAdministrator = true,
                IsEnabled = true,
                VaultId = Guid.NewGuid(),
                SystemPermission = new SystemPermission { ManageEntryTemplates = true, ManagePasswordTemplates = true },
                Audit = NewAudit(userId, now)
            };

            var defaultVault = AddVault(Guid.NewGuid(), "Default", VaultType.Shared);
            var allRights = new VaultPermission();
            allRights.AllowAll();
            defaultVault.VaultPermissions.Users[userId.ToString()] = allRights;
            AddVault(CurrentUser.VaultId, CurrentUser.Name, VaultType.User);
        }

        public static HubStore For(string host)
        {
            // "https://hub.example/" and "hub.example" name the same hub.
            var key = (host ?? string.Empty).Trim().TrimEnd('/');
            key = key.Substring(key.IndexOf("://", StringComparison.Ordinal) + 1).TrimStart('/');

            lock (hubs)
            {
                var fileName = LocalData.GetFileName(Path.Combine("hub", Uri.EscapeDataString(key.ToLowerInvariant())));
                if (!hubs.TryGetValue(key, out HubStore hub))
                {
                    hubs[key] = hub = File.Exists(fileName) ? JsonConvert.DeserializeObject<HubStore>(File.ReadAllText(fileName), Settings) : new HubStore(fileName);
                    hub.fileName = fileName;
                }

                return hub;
            }
        }

        /// <summary>
        /// The hub key sealed to the signed-in user ("sub", "name", "public_key" of the sign-in's
        /// user information); a new hub takes its first user as its administrator. Null for one
        /// who is not a member.
        /// </summary>
        public string EncryptedHubKeyFor(JObject user)
        {
            var id = (string)user["sub"];
            if (EncryptedHubKeys.Count == 0 && id != null)
            {
                CurrentUser.Name = (string)user["name"];
                CurrentUser.Email = (string)user["email"] ?? string.Empty;
                Vaults[CurrentUser.VaultId].Name = CurrentUser.Name;
                EncryptedHubKeys[id] = Convert.ToBase64String(KeySealing.Seal(HubKey, Convert.FromBase64String((string)user["public_key"])));
                Save();
            }

            return id != null && EncryptedHubKeys.TryGetValue(id, out var key) ? key : null;
        }

        /// <summary>Writes the hub to its file; called under Lock after each change.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, JsonConvert.SerializeObject(this, Formatting.Indented, Settings));
        }

        public static Audit NewAudit(Guid userId, DateTime now)
        {
            return new Audit { CreatedBy = userId, CreatedDate = now, ModifiedBy = userId, ModifiedDate = now };
        }

        public void AddLog(Guid vaultId, Guid entryId, string message, params string[] arguments)
        {
            Logs.Add((vaultId, entryId, new Log { Id = Guid.NewGuid(), UserId = CurrentUser.Id, DateTime = DateTime.UtcNow, Message = message, Arguments = arguments }));
        }

        private Vault AddVault(Guid id, string name, VaultType type)
        {
            var vault = new Vault { Id = id, Name = name, Description = string.Empty, Type = type, State = VaultState.Active };
            Vaults[id] = vault;
            Entries[id] = new Dictionary<Guid, Entry>();
            return vault;
        }

        /// <summary>
        /// Dictionaries keyed by several ids are written as lists of key and value, as JSON object
        /// names can't hold them.
        /// </summary>
        private class TupleKeysAsArrays : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>) && objectType.GetGenericArguments()[0].Name.StartsWith("ValueTuple")
                    ? CreateArrayContract(objectType)
                    : base.CreateContract(objectType);
            }
        }
    }
}
