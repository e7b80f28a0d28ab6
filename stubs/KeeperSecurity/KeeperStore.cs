// Stand-in support for the Keeper SDK (not served by NuGet): the Keeper service is not here, so
// its users live in a local JSON file, $KEEPER_STORE or ~/.local/share/Keeper/keeper.json:
// [{ "Username", "Password", "Passcode" (optional authenticator code), "Records": [{ "Uid",
// "Title", "Login", "Password", "Link", "Notes" }], "Folders": [{ "FolderUid", "ParentUid",
// "Name", "FolderType", "Records": [record uids] }] }]. Records in no folder are in the root.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace KeeperSecurity
{
    internal static class KeeperStore
    {
        internal static JObject FindUser(string username)
        {
            var fileName = Environment.GetEnvironmentVariable("KEEPER_STORE");
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Keeper", "keeper.json");
            }
            var users = File.Exists(fileName) ? JArray.Parse(File.ReadAllText(fileName)) : new JArray();
            return users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase));
        }
    }
}
