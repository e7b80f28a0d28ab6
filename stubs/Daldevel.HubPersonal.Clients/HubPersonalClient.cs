// Stand-in for HubPersonalClient of Daldevel.HubPersonal.Clients, the maker's REST client of a
// personal Hub server that is not here. It answers from the state of that server kept in the local
// "hubpersonal" data (see Stubs.LocalData), one record per BaseUrl: the user (the first one that
// the sign-in stand-in signs in there; as the Hub web site does on a vault's first use, its data
// key is made then and sealed to the user's public key as DkPrivateKey), entries with their histories, deleted entries, recently used
// entries, favorites, handbook pages with their histories, and attachments. The data it is given
// is kept as given (the program encrypts it). A missing entry ends in a 404, as on the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.HubPersonal.Clients
{
    public class HubPersonalClient
    {
        private const string DataName = "hubpersonal";
        private static readonly object StoreLock = new object();

        private readonly HttpClient httpClient;

        public HubPersonalClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        /// <summary>
        /// The user that the sign-in stand-in knows by the client's bearer token, when it is this
        /// server's user; null otherwise.
        /// </summary>
        public User GetUser()
        {
            var signedIn = Stubs.SignIn.SignInService.GetUserInfo(httpClient);
            if (signedIn == null)
            {
                return null;
            }
            User user = null;
            Change(hub =>
            {
                if (string.IsNullOrEmpty((string)hub["User"]["DkPrivateKey"]))
                {
                    var dataKey = new byte[32];
                    System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(dataKey);
                    hub["User"] = JObject.FromObject(new User { Id = (Guid)signedIn["sub"], Email = (string)signedIn["email"], DkPrivateKey = Convert.ToBase64String(Stubs.SignIn.KeySealing.Seal(dataKey, Convert.FromBase64String((string)signedIn["public_key"]))) });
                }
                user = (Guid)hub["User"]["Id"] == (Guid)signedIn["sub"] ? hub["User"].ToObject<User>() : null;
            });
            return user;
        }

        public IEnumerable<Entry> GetEntries()
        {
            return Read(hub => List<Entry>(hub, "Entries"));
        }

        public void SaveEntry(SaveEntriesRequest request)
        {
            Change(hub =>
            {
                var entries = Array(hub, "Entries");
                var old = Find(entries, request.EntryId);
                if (old != null)
                {
                    Array(hub, "History").Add(JObject.FromObject(new EntryHistory { Id = Guid.NewGuid(), ModificationDate = DateTime.UtcNow, Data = old.ToObject<Entry>() }));
                    old.Remove();
                }
                entries.Add(JObject.FromObject(new Entry { Id = request.EntryId, Data = request.Data, Timestamp = DateTime.UtcNow }));
                if (request.AddToRecentlyUsed)
                {
                    Touch(hub, request.EntryId);
                }
            });
        }

        public HubPersonalResponse RestoreEntry(SaveEntriesRequest request)
        {
            Change(hub =>
            {
                Find(Array(hub, "Deleted"), request.EntryId)?.Remove();
                Array(hub, "Entries").Add(JObject.FromObject(new Entry { Id = request.EntryId, Data = request.Data, Timestamp = DateTime.UtcNow }));
            });
            return new HubPersonalResponse(200);
        }

        public void SafeDeleteEntry(Guid entryId)
        {
            Change(hub =>
            {
                var entry = Find(Array(hub, "Entries"), entryId) ?? throw NotFound("Entry " + entryId);
                entry.Remove();
                entry["Timestamp"] = DateTime.UtcNow;
                Array(hub, "Deleted").Add(entry);
                foreach (var recent in Array(hub, "Recent").Where(r => (Guid)r["EntryId"] == entryId).ToList())
                {
                    recent.Remove();
                }
            });
        }

        public void DeleteEntry(Guid entryId)
        {
            Change(hub =>
            {
                Find(Array(hub, "Deleted"), entryId)?.Remove();
                foreach (var history in Array(hub, "History").Where(h => (Guid)h["Data"]["Id"] == entryId).ToList())
                {
                    history.Remove();
                }
            });
        }

        public IEnumerable<Entry> GetDeletedEntries()
        {
            return Read(hub => List<Entry>(hub, "Deleted"));
        }

        public void ClearDeletedEntries()
        {
            Change(hub => Array(hub, "Deleted").RemoveAll());
        }

        public void ClearDeletedEntriesBeforeDate(DateTime date)
        {
            Change(hub => RemoveWhere(Array(hub, "Deleted"), e => (DateTime)e["Timestamp"] < date));
        }

        public IEnumerable<EntryHistory> GetEntryHistory(Guid entryId)
        {
            return Read(hub => List<EntryHistory>(hub, "History").Where(h => h.Data.Id == entryId).OrderByDescending(h => h.ModificationDate).ToList());
        }

        public EntryHistory GetEntryHistoryItem(Guid entryId, Guid historyId)
        {
            return GetEntryHistory(entryId).FirstOrDefault(h => h.Id == historyId) ?? throw NotFound("History " + historyId);
        }

        public void DeleteEntryHistory(Guid entryId, Guid historyId)
        {
            Change(hub => RemoveWhere(Array(hub, "History"), h => (Guid)h["Id"] == historyId && (Guid)h["Data"]["Id"] == entryId));
        }

        public void ClearEntryHistoryBefore(DateTime date)
        {
            Change(hub => RemoveWhere(Array(hub, "History"), h => (DateTime)h["ModificationDate"] < date));
        }

        public void AddRecentlyUsed(Guid entryId)
        {
            Change(hub => Touch(hub, entryId));
        }

        public void ClearRecentlyUsedEntries()
        {
            Change(hub => Array(hub, "Recent").RemoveAll());
        }

        public IEnumerable<RecentlyUsedEntry> GetRecentlyUsedEntries()
        {
            return Read(hub => Array(hub, "Recent").OrderByDescending(r => (DateTime)r["Timestamp"])
                .Select(r => new RecentlyUsedEntry { Timestamp = (DateTime)r["Timestamp"], Entry = Find(Array(hub, "Entries"), (Guid)r["EntryId"])?.ToObject<Entry>() })
                .Where(r => r.Entry != null).ToList());
        }

        public FavoriteEntry GetFavorites()
        {
            return Read(hub => hub["Favorites"]?.ToObject<FavoriteEntry>() ?? throw NotFound("Favorites"));
        }

        public void SaveFavorites(FavoriteEntry favorites)
        {
            Change(hub => hub["Favorites"] = JObject.FromObject(favorites));
        }

        public IEnumerable<HandbookPage> GetHandbookPages(Guid entryId)
        {
            return Read(hub => Array(hub, "Handbook").Where(p => (Guid)p["EntryId"] == entryId).Select(p => p.ToObject<HandbookPage>()).ToList());
        }

        public void PutHandbookPage(Guid entryId, Guid pageId, HandbookPage page)
        {
            Change(hub =>
            {
                var pages = Array(hub, "Handbook");
                var old = pages.FirstOrDefault(p => (Guid)p["Id"] == pageId);
                old?.Remove();
                var stored = JObject.FromObject(page);
                stored["EntryId"] = entryId;
                pages.Add(stored);
                Array(hub, "HandbookHistory").Add(JObject.FromObject(new HandbookPageHistory
                {
                    Id = Guid.NewGuid(),
                    Type = old == null ? HandbookPageHistoryType.Create : HandbookPageHistoryType.Update,
                    ModificationDate = DateTime.UtcNow,
                    HandbookPage = page
                }));
            });
        }

        public void DeleteHandbookPage(Guid entryId, Guid pageId)
        {
            Change(hub => RemoveWhere(Array(hub, "Handbook"), p => (Guid)p["Id"] == pageId && (Guid)p["EntryId"] == entryId));
        }

        public IEnumerable<HandbookPageHistory> GetHandbookPageHistory(Guid entryId, Guid pageId)
        {
            return Read(hub => List<HandbookPageHistory>(hub, "HandbookHistory").Where(h => h.HandbookPage.Id == pageId).OrderByDescending(h => h.ModificationDate).ToList());
        }

        public void DeleteHandbookPageHistory(Guid entryId, Guid pageId, Guid historyId)
        {
            Change(hub => RemoveWhere(Array(hub, "HandbookHistory"), h => (Guid)h["Id"] == historyId));
        }

        public IEnumerable<EntryAttachment> GetEntryAttachments(Guid entryId)
        {
            return Read(hub => List<EntryAttachment>(hub, "Attachments").Where(a => a.EntryId == entryId).ToList());
        }

        public void UploadAttachment(UpdateAttachmentRequest request)
        {
            Change(hub =>
            {
                var attachments = Array(hub, "Attachments");
                var old = attachments.FirstOrDefault(a => (Guid)a["Id"] == request.AttachmentId);
                var content = request.Attachment ?? (string)old?["Content"];
                old?.Remove();
                attachments.Add(JObject.FromObject(new { Id = request.AttachmentId, request.EntryId, request.MetaData, request.MimeType, Content = content }));
            });
        }

        public AttachmentResponse DownloadAttachment(Guid attachmentId)
        {
            return Read(hub => Array(hub, "Attachments").FirstOrDefault(a => (Guid)a["Id"] == attachmentId)?.ToObject<AttachmentResponse>() ?? throw NotFound("Attachment " + attachmentId));
        }

        public void DeleteAttachment(Guid entryId, Guid attachmentId)
        {
            Change(hub => RemoveWhere(Array(hub, "Attachments"), a => (Guid)a["Id"] == attachmentId && (Guid)a["EntryId"] == entryId));
        }

        private static HubPersonalApiException NotFound(string what)
        {
            return new HubPersonalApiException(what + " was not found.", 404, string.Empty, null, null);
        }

        private static JArray Array(JObject hub, string name)
        {
            if (!(hub[name] is JArray array))
            {
                hub[name] = array = new JArray();
            }
            return array;
        }

        private static List<T> List<T>(JObject hub, string name)
        {
            return Array(hub, name).ToObject<List<T>>();
        }

        private static JObject Find(JArray entries, Guid id)
        {
            return entries.OfType<JObject>().FirstOrDefault(e => (Guid)e["Id"] == id);
        }

        private static void RemoveWhere(JArray array, Func<JToken, bool> predicate)
        {
            foreach (var item in array.Where(predicate).ToList())
            {
                item.Remove();
            }
        }

        private static void Touch(JObject hub, Guid entryId)
        {
            var recent = Array(hub, "Recent");
            RemoveWhere(recent, r => (Guid)r["EntryId"] == entryId);
            recent.Add(new JObject { ["EntryId"] = entryId, ["Timestamp"] = DateTime.UtcNow });
        }

        private T Read<T>(Func<JObject, T> read)
        {
            lock (StoreLock)
            {
                return read(Hub(LocalData.Read(DataName)));
            }
        }

        private void Change(Action<JObject> change)
        {
            lock (StoreLock)
            {
                var hubs = LocalData.Read(DataName);
                change(Hub(hubs));
                LocalData.Write(DataName, hubs);
            }
        }

        /// <summary>
        /// The record of this server; a server seen for the first time starts empty, with a user
        /// whose vault is not initialized yet.
        /// </summary>
        private JObject Hub(JArray hubs)
        {
            var url = (BaseUrl ?? string.Empty).TrimEnd('/');
            var hub = hubs.OfType<JObject>().FirstOrDefault(h => string.Equals((string)h["BaseUrl"], url, StringComparison.OrdinalIgnoreCase));
            if (hub == null)
            {
                hub = new JObject { ["BaseUrl"] = url, ["User"] = JObject.FromObject(new User { Id = Guid.NewGuid() }) };
                hubs.Add(hub);
            }
            return hub;
        }
    }
}
