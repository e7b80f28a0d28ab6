// Stand-in for HubClient of the Daldevel Hub client library (Daldevel.Hub.Clients), the maker's
// REST client of a Hub server that is not here. It answers from the hub kept on disk for its
// host (HubStore): vaults, groups, entries with their versions, deleted entries, templates,
// attachments, documentation pages, recent entries, overrides and activity logs. Only the calls
// the program makes are here. A missing vault or entry ends in ApiException 404, as on a server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldevel.Hub.Clients
{
    public class HubClient
    {
        /// <summary>The version this stand-in reports as its server's.</summary>
        private const string ServerVersion = "2024.1.0.0";

        private readonly HubStore hub;
        private readonly HttpClient httpClient;

        public HubClient(string baseUrl, HttpClient httpClient)
        {
            hub = HubStore.For(baseUrl);
            this.httpClient = httpClient;
        }

        #region Account

        public Healthz GetHealthz() => new Healthz { Version = ServerVersion };

        /// <summary>
        /// The hub key sealed to the user that the sign-in stand-in knows by the client's bearer
        /// token; none for a user it refuses or one not a member.
        /// </summary>
        public AuthenticationResult PreLogin()
        {
            var user = Stubs.SignIn.SignInService.GetUserInfo(httpClient);
            lock (hub.Lock)
            {
                return new AuthenticationResult { AuthenticatedUser = hub.CurrentUser, EncryptedHubKey = user == null ? null : hub.EncryptedHubKeyFor(user) };
            }
        }

        public Task<AuthenticationResult> PreLoginAsync() => Task.FromResult(PreLogin());

        public SwaggerResponse Login() => new SwaggerResponse(200);

        public Task<SwaggerResponse> LoginAsync() => Task.FromResult(Login());

        public AuthenticatedUser GetCurrentUser() => hub.CurrentUser;

        public Task<AuthenticatedUser> GetCurrentUserAsync() => Task.FromResult(GetCurrentUser());

        public ICollection<User> GetUsers() => new List<User> { hub.CurrentUser };

        public ICollection<UserHistory> GetUsersHistory()
        {
            return GetUsers().Select(u => new UserHistory { Id = u.Id, Name = u.Name, Email = u.Email }).ToList();
        }

        public ICollection<Group> GetGroups()
        {
            lock (hub.Lock)
            {
                return hub.Groups.ToList();
            }
        }

        public ServerConfiguration GetServerConfiguration() => hub.ServerConfiguration;

        public SystemSettings GetSystemSettings() => hub.SystemSettings;

        #endregion

        #region Vaults and entries

        public ICollection<Vault> GetVaults()
        {
            lock (hub.Lock)
            {
                return hub.Vaults.Values.ToList();
            }
        }

        public Vault GetVault(Guid vaultId)
        {
            lock (hub.Lock)
            {
                return hub.Vaults.TryGetValue(vaultId, out Vault vault) ? vault : throw NotFound();
            }
        }

        public ICollection<Entry> GetEntries(Guid vaultId)
        {
            lock (hub.Lock)
            {
                return VaultEntries(vaultId).Values.ToList();
            }
        }

        /// <summary>The vault's entries as kept for offline use: here the same entries.</summary>
        public ICollection<Entry> GetOfflineVaultEntries(Guid vaultId) => GetEntries(vaultId);

        public Entry GetEntry(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                return VaultEntries(vaultId).TryGetValue(entryId, out Entry entry) ? entry : throw NotFound();
            }
        }

        /// <summary>
        /// Adds or replaces the entry; a replaced entry's version is kept in its history.
        /// </summary>
        public void PutEntry(Guid vaultId, Guid entryId, Entry entry)
        {
            lock (hub.Lock)
            {
                var entries = VaultEntries(vaultId);
                var now = DateTime.UtcNow;
                entry.Id = entryId;
                entry.Metadata = entry.Metadata ?? new EntryMetadata();

                if (entries.TryGetValue(entryId, out Entry previous))
                {
                    History(vaultId, entryId).Add(previous);
                    entry.Metadata.Version = previous.Metadata.Version + 1;
                    entry.Audit = new Audit { CreatedBy = previous.Audit.CreatedBy, CreatedDate = previous.Audit.CreatedDate, ModifiedBy = hub.CurrentUser.Id, ModifiedDate = now };
                }
                else
                {
                    entry.Metadata.Version = 1;
                    entry.Audit = HubStore.NewAudit(hub.CurrentUser.Id, now);
                }

                entries[entryId] = entry;
                hub.AddLog(vaultId, entryId, previous == null ? "EntryAdded" : "EntryModified", entry.Metadata.Name);
                hub.Save();
            }
        }

        public void DeleteEntry(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                var entry = GetEntry(vaultId, entryId);
                VaultEntries(vaultId).Remove(entryId);
                var audit = new Audit { CreatedBy = entry.Audit.CreatedBy, CreatedDate = entry.Audit.CreatedDate, ModifiedBy = hub.CurrentUser.Id, ModifiedDate = DateTime.UtcNow };
                hub.Deleted[(vaultId, entryId)] = (new DeletedEntry { EntryId = entryId, Name = entry.Metadata.Name, Audit = audit }, entry);
                hub.AddLog(vaultId, entryId, "EntryDeleted", entry.Metadata.Name);
                hub.Save();
            }
        }

        public ICollection<DeletedEntry> GetDeletedEntries(Guid vaultId)
        {
            lock (hub.Lock)
            {
                return hub.Deleted.Where(d => d.Key.Item1 == vaultId).Select(d => d.Value.Item1).ToList();
            }
        }

        public SwaggerResponse RestoreDeletedEntry(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                if (!hub.Deleted.TryGetValue((vaultId, entryId), out var deleted) || VaultEntries(vaultId).ContainsKey(entryId))
                {
                    return new SwaggerResponse(404);
                }

                hub.Deleted.Remove((vaultId, entryId));
                VaultEntries(vaultId)[entryId] = deleted.Item2;
                hub.AddLog(vaultId, entryId, "EntryRestored", deleted.Item1.Name);
                hub.Save();
                return new SwaggerResponse(200);
            }
        }

        public void MoveEntry(MoveRequest request)
        {
            lock (hub.Lock)
            {
                DeleteEntry(request.SourceVaultId, request.SourceEntryId);
                hub.Deleted.Remove((request.SourceVaultId, request.SourceEntryId));
                PutEntry(request.DestinationVaultId, request.DestinationEntry.Id, request.DestinationEntry);
            }
        }

        public EntryKey GetEntrySensitiveKey(Guid vaultId, Guid entryId) => new EntryKey { SensitiveKey = GetEntry(vaultId, entryId).Metadata.SensitiveKey };

        public EntryKey GetEntryPasswordKey(Guid vaultId, Guid entryId) => new EntryKey { PasswordKey = GetEntry(vaultId, entryId).Metadata.PasswordKey };

        #endregion

        #region Entry history

        /// <summary>The entry's earlier versions, oldest first.</summary>
        public ICollection<Entry> GetEntryHistory(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                return History(vaultId, entryId).ToList();
            }
        }

        public Entry GetEntryHistoryVersion(Guid vaultId, Guid entryId, int version)
        {
            lock (hub.Lock)
            {
                return History(vaultId, entryId).FirstOrDefault(e => e.Metadata.Version == version) ?? throw NotFound();
            }
        }

        public EntryKey GetEntryHistorySensitiveKey(Guid vaultId, Guid entryId, int version) => new EntryKey { SensitiveKey = GetEntryHistoryVersion(vaultId, entryId, version).Metadata.SensitiveKey };

        public EntryKey GetEntryHistoryPasswordKey(Guid vaultId, Guid entryId, int version) => new EntryKey { PasswordKey = GetEntryHistoryVersion(vaultId, entryId, version).Metadata.PasswordKey };

        /// <summary>Makes an earlier version current again, as a new version.</summary>
        public void RestoreEntry(Guid vaultId, Guid entryId, int version)
        {
            lock (hub.Lock)
            {
                var old = GetEntryHistoryVersion(vaultId, entryId, version);
                PutEntry(vaultId, entryId, new Entry { Data = old.Data, Metadata = new EntryMetadata { Name = old.Metadata.Name, Description = old.Metadata.Description, SensitiveKey = old.Metadata.SensitiveKey, PasswordKey = old.Metadata.PasswordKey } });
            }
        }

        public SwaggerResponse DeleteEntryHistory(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                History(vaultId, entryId).Clear();
                hub.Save();
                return new SwaggerResponse(200);
            }
        }

        public ICollection<Log> GetEntryLogs(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                return hub.Logs.Where(l => l.vaultId == vaultId && l.entryId == entryId).Select(l => l.log).ToList();
            }
        }

        public ICollection<Log> GetVaultLogs(Guid vaultId)
        {
            lock (hub.Lock)
            {
                return hub.Logs.Where(l => l.vaultId == vaultId).Select(l => l.log).ToList();
            }
        }

        #endregion

        #region Templates

        public ICollection<EntryTemplate> GetEntryTemplates()
        {
            lock (hub.Lock)
            {
                return hub.EntryTemplates.Values.ToList();
            }
        }

        public void PutEntryTemplate(Guid templateId, EntryTemplate template)
        {
            lock (hub.Lock)
            {
                template.Id = templateId;
                template.Audit = template.Audit ?? HubStore.NewAudit(hub.CurrentUser.Id, DateTime.UtcNow);
                hub.EntryTemplates[templateId] = template;
                hub.Save();
            }
        }

        public void DeleteEntryTemplate(Guid templateId)
        {
            lock (hub.Lock)
            {
                if (!hub.EntryTemplates.Remove(templateId))
                {
                    throw NotFound();
                }
                hub.Save();
            }
        }

        public ICollection<PasswordTemplate> GetPasswordTemplates()
        {
            lock (hub.Lock)
            {
                return hub.PasswordTemplates.Values.ToList();
            }
        }

        public void PutPasswordTemplate(Guid templateId, PasswordTemplate template)
        {
            lock (hub.Lock)
            {
                template.Id = templateId;
                hub.PasswordTemplates[templateId] = template;
                hub.Save();
            }
        }

        public void DeletePasswordTemplate(Guid templateId)
        {
            lock (hub.Lock)
            {
                hub.PasswordTemplates.Remove(templateId);
                hub.Save();
            }
        }

        #endregion

        #region Attachments and documentation

        public ICollection<Attachment> GetAttachments(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                return hub.Attachments.Where(a => a.Key.Item1 == vaultId && a.Key.Item2 == entryId).Select(a => a.Value.Item1).ToList();
            }
        }

        public void PutAttachment(Guid vaultId, Guid entryId, Guid attachmentId, Attachment attachment, byte[] data)
        {
            lock (hub.Lock)
            {
                attachment.Id = attachmentId;
                hub.Attachments[(vaultId, entryId, attachmentId)] = (attachment, data ?? new byte[0]);
                hub.Save();
            }
        }

        /// <summary>The stored file, with its encrypted key in the "data-key" header.</summary>
        public FileResponse GetAttachmentFile(Guid vaultId, Guid entryId, Guid attachmentId)
        {
            lock (hub.Lock)
            {
                var (attachment, data) = Attachment(vaultId, entryId, attachmentId);
                var headers = new Dictionary<string, IEnumerable<string>>();
                if (attachment.Metadata?.DataKey != null)
                {
                    headers["data-key"] = new[] { attachment.Metadata.DataKey };
                }

                return new FileResponse { Headers = headers, Stream = new MemoryStream(data, false) };
            }
        }

        public EntryKey GetAttachmentPasswordKey(Guid vaultId, Guid entryId, Guid attachmentId)
        {
            lock (hub.Lock)
            {
                return new EntryKey { PasswordKey = Attachment(vaultId, entryId, attachmentId).Item1.Metadata?.PasswordKey };
            }
        }

        public void DeleteAttachment(Guid vaultId, Guid entryId, Guid attachmentId)
        {
            lock (hub.Lock)
            {
                hub.Attachments.Remove((vaultId, entryId, attachmentId));
                hub.Save();
            }
        }

        public ICollection<HandbookPage> GetHandbookPages(Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                return hub.HandbookPages.Where(p => p.Key.Item1 == vaultId && p.Key.Item2 == entryId && p.Value.Count > 0).Select(p => (HandbookPage)p.Value.Last()).ToList();
            }
        }

        public HandbookPage GetHandbookPage(Guid vaultId, Guid entryId, Guid pageId) => GetHandbookPageHistories(vaultId, entryId, pageId).LastOrDefault() ?? throw NotFound();

        public ICollection<HandbookPageHistory> GetHandbookPageHistories(Guid vaultId, Guid entryId, Guid pageId)
        {
            lock (hub.Lock)
            {
                return hub.HandbookPages.TryGetValue((vaultId, entryId, pageId), out var versions) ? versions.ToList() : new List<HandbookPageHistory>();
            }
        }

        /// <summary>Each save of a page is kept as its next version.</summary>
        public void PutHandbookPage(Guid vaultId, Guid entryId, Guid pageId, HandbookPage page)
        {
            lock (hub.Lock)
            {
                if (!hub.HandbookPages.TryGetValue((vaultId, entryId, pageId), out var versions))
                {
                    hub.HandbookPages[(vaultId, entryId, pageId)] = versions = new List<HandbookPageHistory>();
                }

                versions.Add(new HandbookPageHistory { Id = pageId, Name = page.Name, Data = page.Data, Version = versions.Count == 0 ? 1 : versions.Last().Version + 1, Audit = HubStore.NewAudit(hub.CurrentUser.Id, DateTime.UtcNow) });
                hub.Save();
            }
        }

        public void DeleteHandbookPage(Guid vaultId, Guid entryId, Guid pageId)
        {
            lock (hub.Lock)
            {
                hub.HandbookPages.Remove((vaultId, entryId, pageId));
                hub.Save();
            }
        }

        public void DeleteHandbookPageHistory(Guid vaultId, Guid entryId, Guid pageId, int version)
        {
            lock (hub.Lock)
            {
                if (hub.HandbookPages.TryGetValue((vaultId, entryId, pageId), out var versions))
                {
                    versions.RemoveAll(v => v.Version == version);
                }
                hub.Save();
            }
        }

        #endregion

        #region Per user

        public ICollection<RecentEntry> GetUserRecentEntries(Guid userId)
        {
            lock (hub.Lock)
            {
                return hub.RecentEntries.TryGetValue(userId, out var recent) ? recent.ToList() : new List<RecentEntry>();
            }
        }

        /// <summary>An entry opened again replaces its earlier place in the list.</summary>
        public void PutUserRecentEntries(Guid userId, RecentEntry recentEntry)
        {
            lock (hub.Lock)
            {
                if (!hub.RecentEntries.TryGetValue(userId, out var recent))
                {
                    hub.RecentEntries[userId] = recent = new List<RecentEntry>();
                }

                recent.RemoveAll(r => r.VaultId == recentEntry.VaultId && r.EntryId == recentEntry.EntryId);
                recent.Add(recentEntry);
                hub.Save();
            }
        }

        public void DeleteUserRecentEntries(Guid userId)
        {
            lock (hub.Lock)
            {
                hub.RecentEntries.Remove(userId);
                hub.Save();
            }
        }

        public ICollection<EntryOverride> GetUserEntryOverrides(Guid userId)
        {
            lock (hub.Lock)
            {
                return hub.EntryOverrides.TryGetValue(userId, out var overrides) ? overrides.Values.ToList() : new List<EntryOverride>();
            }
        }

        public void PutUserEntryOverride(Guid userId, Guid vaultId, Guid entryId, EntryOverride entryOverride)
        {
            lock (hub.Lock)
            {
                if (!hub.EntryOverrides.TryGetValue(userId, out var overrides))
                {
                    hub.EntryOverrides[userId] = overrides = new Dictionary<(Guid, Guid), EntryOverride>();
                }

                overrides[(vaultId, entryId)] = entryOverride;
                hub.Save();
            }
        }

        public void DeleteUserEntryOverride(Guid userId, Guid vaultId, Guid entryId)
        {
            lock (hub.Lock)
            {
                if (hub.EntryOverrides.TryGetValue(userId, out var overrides))
                {
                    overrides.Remove((vaultId, entryId));
                }
                hub.Save();
            }
        }

        #endregion

        private Dictionary<Guid, Entry> VaultEntries(Guid vaultId)
        {
            return hub.Entries.TryGetValue(vaultId, out var entries) ? entries : throw NotFound();
        }

        private List<Entry> History(Guid vaultId, Guid entryId)
        {
            if (!hub.History.TryGetValue((vaultId, entryId), out var history))
            {
                hub.History[(vaultId, entryId)] = history = new List<Entry>();
            }

            return history;
        }

        private (Attachment, byte[]) Attachment(Guid vaultId, Guid entryId, Guid attachmentId)
        {
            return hub.Attachments.TryGetValue((vaultId, entryId, attachmentId), out var attachment) ? attachment : throw NotFound();
        }

        private static ApiException NotFound()
        {
            return new ApiException("Not Found", 404, string.Empty, null, null);
        }
    }
}
