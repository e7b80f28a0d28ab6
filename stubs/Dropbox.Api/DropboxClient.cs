// Stand-in for Dropbox.Api (not served by NuGet): the Dropbox service is not here, so each access
// token's account lives in the local "dropbox" data (see Stubs.LocalData): [{ "AccessToken",
// "AccountId", "Email", "Name" }], and the account's files in the folder dropbox/<AccountId>/
// beside that file. Only the members that the callers use. Dropbox's sign-in page is not here either:
// GetAuthorizeUri stands in for it, signing the local user in at once (a new token for the account
// named after the user) and answering with the redirect that the page would send back.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token,
        Code
    }

    public class OAuth2Response
    {
        public OAuth2Response(string accessToken, string state)
        {
            AccessToken = accessToken;
            State = state;
        }

        public string AccessToken { get; }

        public string State { get; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType responseType, string clientId, Uri redirectUri, string state)
        {
            var accounts = LocalData.Read("dropbox");
            var token = Guid.NewGuid().ToString("N");
            accounts.Add(new JObject { ["AccessToken"] = token, ["AccountId"] = Environment.UserName, ["Email"] = Environment.UserName + "@localhost", ["Name"] = Environment.UserName });
            LocalData.Write("dropbox", accounts);
            return new Uri(redirectUri + "#access_token=" + token + "&token_type=bearer&state=" + Uri.EscapeDataString(state ?? string.Empty) + "&uid=" + Environment.UserName + "&");
        }

        /// <summary>
        /// Reads access_token and state from the redirect's fragment.
        /// </summary>
        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            var values = redirectedUri.Fragment.TrimStart('#').Split('&')
                .Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            if (!values.TryGetValue("access_token", out var token))
            {
                throw new ArgumentException("The supplied uri has no access token", nameof(redirectedUri));
            }
            values.TryGetValue("state", out var state);
            return new OAuth2Response(token, state);
        }
    }

    public class ApiException<TError> : Exception
    {
        public ApiException(TError errorResponse, string message) : base(message)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }

    public class AuthException : Exception
    {
        public AuthException(string message) : base(message)
        {
        }
    }

    public class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2AccessToken)
        {
            var account = LocalData.Read("dropbox").OfType<JObject>().FirstOrDefault(a => (string)a["AccessToken"] == oauth2AccessToken);
            if (account == null)
            {
                throw new AuthException("invalid_access_token");
            }
            Users = new UsersUserRoutes(account.ToObject<FullAccount>());
            Files = new FilesUserRoutes(Path.Combine(Path.GetDirectoryName(LocalData.GetFileName("dropbox")), "dropbox", (string)account["AccountId"]));
        }

        public UsersUserRoutes Users { get; }

        public FilesUserRoutes Files { get; }

        public void Dispose()
        {
        }
    }
}

namespace Dropbox.Api.Users
{
    public class FullAccount
    {
        public string AccountId { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }
    }

    public class UsersUserRoutes
    {
        private readonly FullAccount account;

        internal UsersUserRoutes(FullAccount account)
        {
            this.account = account;
        }

        public Task<FullAccount> GetCurrentAccountAsync()
        {
            return Task.FromResult(account);
        }
    }
}

namespace Dropbox.Api.Files
{
    public class GetMetadataError
    {
        public GetMetadataError(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class Metadata
    {
        public string Name { get; set; }

        public string PathDisplay { get; set; }

        public FileMetadata AsFile => this as FileMetadata;
    }

    public class FileMetadata : Metadata
    {
        public DateTime ClientModified { get; set; }

        public DateTime ServerModified { get; set; }

        public ulong Size { get; set; }
    }

    public class WriteMode
    {
        public class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }

        public class Add : WriteMode
        {
            public static readonly Add Instance = new Add();
        }
    }

    public interface IDownloadResponse<out TResponse> : IDisposable
    {
        TResponse Response { get; }

        Task<byte[]> GetContentAsByteArrayAsync();
    }

    public class FilesUserRoutes
    {
        private readonly string folder;

        internal FilesUserRoutes(string folder)
        {
            this.folder = folder;
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.Run(() => (Metadata)Describe(path));
        }

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            return Task.Run(() => (IDownloadResponse<FileMetadata>)new DownloadResponse(Describe(path), LocalPath(path)));
        }

        public Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false, Stream body = null)
        {
            return Task.Run(() =>
            {
                var localPath = LocalPath(path);
                if (File.Exists(localPath) && !(mode is WriteMode.Overwrite))
                {
                    if (!autorename)
                    {
                        throw new IOException("Conflict: " + path + " already exists");
                    }
                    localPath = Path.Combine(Path.GetDirectoryName(localPath), Path.GetFileNameWithoutExtension(localPath) + " (1)" + Path.GetExtension(localPath));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                using (var file = File.Create(localPath))
                {
                    body?.CopyTo(file);
                }
                if (clientModified.HasValue)
                {
                    File.SetLastWriteTime(localPath, clientModified.Value);
                }
                return Describe(path);
            });
        }

        private string LocalPath(string path)
        {
            return Path.Combine(folder, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private FileMetadata Describe(string path)
        {
            var file = new FileInfo(LocalPath(path));
            if (!file.Exists)
            {
                throw new ApiException<GetMetadataError>(new GetMetadataError(path), "path/not_found/");
            }
            return new FileMetadata
            {
                Name = file.Name,
                PathDisplay = path,
                ClientModified = file.LastWriteTime,
                ServerModified = file.LastWriteTimeUtc,
                Size = (ulong)file.Length
            };
        }

        private class DownloadResponse : IDownloadResponse<FileMetadata>
        {
            private readonly string localPath;

            public DownloadResponse(FileMetadata response, string localPath)
            {
                Response = response;
                this.localPath = localPath;
            }

            public FileMetadata Response { get; }

            public Task<byte[]> GetContentAsByteArrayAsync()
            {
                return Task.Run(() => File.ReadAllBytes(localPath));
            }

            public void Dispose()
            {
            }
        }
    }
}
