// Stand-in for the Google Drive service and Google's sign-in, which are not here: a small HTTP
// service on 127.0.0.1 that answers the calls that the real Google.Apis.Drive.v3 client makes for
// the Google Drive data source (the token endpoint, a file looked up by name, its download, and
// resumable create and update uploads). Each account's refresh tokens are kept in the local
// "googledrive" data (see Stubs.LocalData), its files in the folder googledrive/<account>/ beside it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleDrive
{
    public static class GoogleDriveService
    {
        private static readonly Lazy<string> uri = new Lazy<string>(Start);

        /// <summary>
        /// The service's address (it starts on first use), ending with a slash.
        /// </summary>
        public static string Uri => uri.Value;

        private static string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var prefix = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    try
                    {
                        Answer(context, prefix);
                    }
                    catch (Exception ex)
                    {
                        Reply(context.Response, 500, new JObject { ["error"] = ex.Message });
                    }
                }
            });
            return prefix;
        }

        private static void Answer(HttpListenerContext context, string prefix)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var input = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
            var body = request.HttpMethod == "PUT" ? null : new StreamReader(input).ReadToEnd();

            if (path == "/auth")
            {
                // The sign-in page: the local user consents at once.
                context.Response.Redirect(request.QueryString["redirect_uri"] + "?code=" + Guid.NewGuid().ToString("N") + "&state=" + System.Uri.EscapeDataString(request.QueryString["state"] ?? string.Empty));
                context.Response.Close();
                return;
            }
            if (path == "/token")
            {
                var form = System.Web.HttpUtility.ParseQueryString(body);
                var accounts = LocalData.Read("googledrive");
                var token = form["refresh_token"];
                if (form["grant_type"] == "authorization_code")
                {
                    token = Guid.NewGuid().ToString("N");
                    accounts.Add(new JObject { ["RefreshToken"] = token, ["Account"] = Environment.UserName });
                    LocalData.Write("googledrive", accounts);
                }
                else if (!accounts.Any(a => (string)a["RefreshToken"] == token))
                {
                    Reply(context.Response, 400, new JObject { ["error"] = "invalid_grant" });
                    return;
                }
                Reply(context.Response, 200, new JObject { ["access_token"] = token, ["refresh_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer" });
                return;
            }

            var bearer = (request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
            var account = LocalData.Read("googledrive").FirstOrDefault(a => (string)a["RefreshToken"] == bearer);
            if (account == null)
            {
                Reply(context.Response, 401, new JObject { ["error"] = new JObject { ["code"] = 401, ["message"] = "Invalid Credentials" } });
                return;
            }
            var folder = Path.Combine(Path.GetDirectoryName(LocalData.GetFileName("googledrive")), "googledrive", (string)account["Account"]);
            Directory.CreateDirectory(folder);

            var fileId = path.Split('/').Last();
            if (path == "/drive/v3/files" && request.HttpMethod == "GET")
            {
                var name = Regex.Match(request.QueryString["q"] ?? string.Empty, @"name = '((?:\\.|[^'])*)'").Groups[1].Value.Replace("\\'", "'").Replace("\\\\", "\\");
                var files = new JArray(Directory.GetFiles(folder).Select(Path.GetFileName).Where(id => IdOf(name) == id).Select(id => new JObject { ["id"] = id, ["name"] = name }));
                Reply(context.Response, 200, new JObject { ["files"] = files });
            }
            else if (path.StartsWith("/drive/v3/files/") && request.QueryString["alt"] == "media")
            {
                var data = File.ReadAllBytes(Path.Combine(folder, fileId));
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
            else if (path.StartsWith("/upload/drive/v3/files"))
            {
                // A resumable upload's start: the file is named (create) or given (update).
                var id = request.HttpMethod == "POST" ? IdOf((string)JObject.Parse(body)["name"]) : fileId;
                context.Response.AddHeader("Location", prefix + "upload/session/" + id);
                Reply(context.Response, 200, new JObject());
            }
            else if (path.StartsWith("/upload/session/") && request.HttpMethod == "PUT")
            {
                using (var file = File.Create(Path.Combine(folder, fileId)))
                {
                    input.CopyTo(file);
                }
                Reply(context.Response, 200, new JObject { ["id"] = fileId, ["name"] = Encoding.UTF8.GetString(Enumerable.Range(0, fileId.Length / 2).Select(i => Convert.ToByte(fileId.Substring(i * 2, 2), 16)).ToArray()) });
            }
            else
            {
                Reply(context.Response, 404, new JObject { ["error"] = new JObject { ["code"] = 404, ["message"] = "File not found" } });
            }
        }

        private static string IdOf(string name)
        {
            return string.Concat(Encoding.UTF8.GetBytes(name).Select(b => b.ToString("x2")));
        }

        private static void Reply(HttpListenerResponse response, int status, JObject json)
        {
            var data = Encoding.UTF8.GetBytes(json.ToString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
