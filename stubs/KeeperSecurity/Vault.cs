// Stand-in for the Keeper SDK's KeeperSecurity.Vault (not served by NuGet): VaultOnline reads the
// logged-in user's records and folders from the local "keeper" store (see KeeperStore).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KeeperSecurity.Authentication;
using KeeperSecurity.Authentication.Async;
using Newtonsoft.Json.Linq;

namespace KeeperSecurity.Vault
{
    public enum FolderType
    {
        UserFolder,
        SharedFolder,
        SharedFolderFolder
    }

    public class PasswordRecord
    {
        public string Uid { get; set; }

        public string Title { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Link { get; set; }

        public string Notes { get; set; }
    }

    public class FolderNode
    {
        public string FolderUid { get; set; }

        public string ParentUid { get; set; }

        public string Name { get; set; }

        public FolderType FolderType { get; set; }

        public List<string> Records { get; set; } = new List<string>();
    }

    public class VaultOnline
    {
        private readonly IAuthentication auth;

        public VaultOnline(IAuthentication auth)
        {
            this.auth = auth;
        }

        public IEnumerable<PasswordRecord> Records { get; private set; } = new PasswordRecord[0];

        public IEnumerable<FolderNode> Folders { get; private set; } = new FolderNode[0];

        public FolderNode RootFolder { get; private set; } = new FolderNode { Name = "My Vault" };

        public Task SyncDown()
        {
            if (!auth.IsAuthenticated())
            {
                throw new KeeperApiException("session_token", "Not logged in");
            }
            var user = (auth as Auth)?.User ?? KeeperStore.FindUser(auth.Username);
            Records = user["Records"]?.ToObject<PasswordRecord[]>() ?? new PasswordRecord[0];
            Folders = user["Folders"]?.ToObject<FolderNode[]>() ?? new FolderNode[0];
            RootFolder = new FolderNode
            {
                Name = "My Vault",
                Records = Records.Select(r => r.Uid).Where(uid => Folders.All(f => !f.Records.Contains(uid))).ToList()
            };
            return Task.CompletedTask;
        }
    }
}
