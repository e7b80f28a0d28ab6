// Part of the stand-in for the Daldevel Hub client library (Daldevel.Hub.Clients): the state of
// one Hub server, kept in memory. A hub is made on first contact with its host the way a new Hub
// starts: its administrator account, a shared "Default" vault and the account's own vault, and no
// invitation key for this machine (so a full sign-in is refused until one is given).
using System;
using System.Collections.Generic;

namespace Daldevel.Hub.Clients
{
    internal class HubStore
    {
        private static readonly Dictionary<string, HubStore> hubs = new Dictionary<string, HubStore>(StringComparer.OrdinalIgnoreCase);

        public readonly object Lock = new object();
        public readonly AuthenticatedUser CurrentUser;
        public string EncryptedHubKey;
        public readonly List<Group> Groups = new List<Group>();
        public readonly Dictionary<Guid, Vault> Vaults = new Dictionary<Guid, Vault>();
        public readonly Dictionary<Guid, Dictionary<Guid, Entry>> Entries = new Dictionary<Guid, Dictionary<Guid, Entry>>();
        public readonly Dictionary<(Guid, Guid), List<Entry>> History = new Dictionary<(Guid, Guid), List<Entry>>();
        public readonly Dictionary<(Guid, Guid), (DeletedEntry, Entry)> Deleted = new Dictionary<(Guid, Guid), (DeletedEntry, Entry)>();
        public readonly Dictionary<Guid, EntryTemplate> EntryTemplates = new Dictionary<Guid, EntryTemplate>();
        public readonly Dictionary<Guid, PasswordTemplate> PasswordTemplates = new Dictionary<Guid, PasswordTemplate>();
        public readonly Dictionary<Guid, List<RecentEntry>> RecentEntries = new Dictionary<Guid, List<RecentEntry>>();
        public readonly Dictionary<Guid, Dictionary<(Guid, Guid), EntryOverride>> EntryOverrides = new Dictionary<Guid, Dictionary<(Guid, Guid), EntryOverride>>();
        public readonly Dictionary<(Guid, Guid, Guid), (Attachment, byte[])> Attachments = new Dictionary<(Guid, Guid, Guid), (Attachment, byte[])>();
        public readonly Dictionary<(Guid, Guid, Guid), List<HandbookPageHistory>> HandbookPages = new Dictionary<(Guid, Guid, Guid), List<HandbookPageHistory>>();
        public readonly List<(Guid vaultId, Guid entryId, Log log)> Logs = new List<(Guid, Guid, Log)>();
        public readonly SystemSettings SystemSettings = new SystemSettings { Id = Guid.NewGuid() };
        public readonly ServerConfiguration ServerConfiguration = new ServerConfiguration { Integration = new IntegrationConfiguration() };

        private HubStore()
        {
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
                if (!hubs.TryGetValue(key, out HubStore hub))
                {
                    hubs[key] = hub = new HubStore();
                }

                return hub;
            }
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
    }
}
