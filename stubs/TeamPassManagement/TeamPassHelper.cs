// Stand-in for TeamPassManagement, the TeamPass API client (not served by NuGet): the server is
// not here, so each server's folders and items live in the local "teampass" data (see
// Stubs.LocalData): [{ "Uri", "ApiKey", "Folders": [{ "ID", "Title", "Users": [user names, none
// means everyone], "Items": [{ "ID", "Label", "Login", "Password", "Url", "Description" }] }] }].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace TeamPassManagement
{
    public class TeamPassFolder
    {
        public string ID { get; set; }

        public string Title { get; set; }
    }

    public class TeamPassItem
    {
        public string ID { get; set; }

        public string Label { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Description { get; set; }
    }

    public static class TeamPassHelper
    {
        public static string Uri { get; set; }

        public static string ApiKey { get; set; }

        public static Task<TeamPassFolder[]> GetFolders(string username)
        {
            return Task.Run(() => Folders()
                .Where(f => !(f["Users"] is JArray users) || !users.Any() || users.Any(u => string.Equals((string)u, username, StringComparison.OrdinalIgnoreCase)))
                .Select(f => f.ToObject<TeamPassFolder>()).ToArray());
        }

        public static Task<TeamPassItem[]> GetItemsInFolder(string folderId)
        {
            return Task.Run(() => Items(Folders().Where(f => (string)f["ID"] == folderId)).ToArray());
        }

        public static Task<TeamPassItem[]> GetItemInformation(string id)
        {
            return Task.Run(() => Items(Folders()).Where(i => i.ID == id).ToArray());
        }

        private static IEnumerable<TeamPassItem> Items(IEnumerable<JObject> folders)
        {
            return folders.SelectMany(f => f["Items"]?.ToObject<TeamPassItem[]>() ?? new TeamPassItem[0]);
        }

        private static IEnumerable<JObject> Folders()
        {
            var server = LocalData.Read("teampass").OfType<JObject>().FirstOrDefault(s =>
                string.Equals(((string)s["Uri"])?.TrimEnd('/'), Uri?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (server == null || (string)server["ApiKey"] != ApiKey)
            {
                throw new AuthenticationException("The API key is not valid for " + Uri);
            }
            return (server["Folders"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }
    }
}
