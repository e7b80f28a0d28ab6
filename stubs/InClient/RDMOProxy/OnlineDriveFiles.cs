// Stand-in for the file storage of the maker's online drive, which is not here: a small HTTP
// service on 127.0.0.1 (started on first use) that keeps each account's drive files in the folder
// rdmo-drive/<account>/ beside the local "rdmo" data (see Stubs.LocalData). The online service's
// stand-in hands out their addresses; a GET answers the file with its Last-Modified date (304 when
// it has not changed since If-Modified-Since, 404 when there is none), a PUT replaces it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Stubs;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public static class OnlineDriveFiles
    {
        private static readonly Lazy<string> uri = new Lazy<string>(Start);

        /// <summary>
        /// The service's address (it starts on first use), ending with a slash.
        /// </summary>
        public static string Uri => uri.Value;

        /// <summary>
        /// The folder of an account's drive files.
        /// </summary>
        public static string Folder(string account)
        {
            return Path.Combine(Path.GetDirectoryName(LocalData.GetFileName("rdmo")), "rdmo-drive", account.ToLowerInvariant());
        }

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
                        Answer(context);
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
            });
            return prefix;
        }

        private static void Answer(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(System.Uri.UnescapeDataString).ToArray();
            if (parts.Length != 2 || parts.Any(p => p.Length == 0 || p.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || p.StartsWith(".")))
            {
                context.Response.StatusCode = 400;
                return;
            }

            var file = Path.Combine(Folder(parts[0]), parts[1]);
            if (context.Request.HttpMethod == "PUT")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var output = File.Create(file))
                {
                    context.Request.InputStream.CopyTo(output);
                }
                context.Response.StatusCode = 201;
                return;
            }

            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var modified = File.GetLastWriteTimeUtc(file);
            modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
            var since = context.Request.Headers["If-Modified-Since"];
            if (since != null && DateTime.TryParse(since, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var sinceUtc) && modified <= sinceUtc)
            {
                context.Response.StatusCode = 304;
                return;
            }

            var data = File.ReadAllBytes(file);
            context.Response.AddHeader("Last-Modified", modified.ToString("R"));
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
