using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Daldevel.Protocols;
using Renci.SshNet;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.WebDav
{
    /// <summary>
    /// WebDAV client over HTTP(S): PROPFIND lists, GET and PUT transfer, DELETE, MKCOL and MOVE;
    /// directly, through an HTTP proxy, or through an SSH tunnel.
    /// </summary>
    public class WebDavClient : FileTransferClient<WebDavResult>
    {
        private static readonly XNamespace dav = "DAV:";

        private NetworkCredential credentials;
        private bool open;
        private HttpWebRequest pendingUpload;
        private IWebProxy proxy;
        private string root;
        private SshClient tunnel;

        public bool UseSsl { get; set; }

        protected override bool IsOpen => open;

        protected override void Close()
        {
            open = false;
            tunnel?.Dispose();
            tunnel = null;
        }

        protected override void DeleteFile(string path)
        {
            Send("DELETE", path).Dispose();
        }

        protected override void DeleteFolder(string path)
        {
            Send("DELETE", path.TrimEnd('/') + "/").Dispose();
        }

        protected override void FinishTransfer()
        {
            if (pendingUpload == null)
            {
                return;
            }

            var request = pendingUpload;
            pendingUpload = null;
            request.GetResponse().Dispose();
        }

        protected override TransferResult.ListItem? GetItem(string path)
        {
            try
            {
                var item = Find(path, "0").FirstOrDefault();
                return item.Name == null ? null : item;
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        protected override TransferResult.ListItem[] ListFolder(string path)
        {
            // The first response of a depth 1 listing is the folder itself.
            return Find(path.TrimEnd('/') + "/", "1").Skip(1).ToArray();
        }

        protected override void MakeFolder(string path)
        {
            Send("MKCOL", path).Dispose();
        }

        protected override void Open()
        {
            var host = Host;
            var port = Port;
            if (ProxyType == ProxyType.Ssh)
            {
                tunnel = OpenSshTunnel(out var localPort);
                host = "127.0.0.1";
                port = (int)localPort;
            }
            else if (ProxyType != ProxyType.None && !string.IsNullOrEmpty(ProxyHost))
            {
                if (ProxyType != ProxyType.Http && ProxyType != ProxyType.TunnelingHttp && ProxyType != ProxyType.HttpTunnel10 && ProxyType != ProxyType.HttpTunnel11)
                {
                    throw new NotSupportedException("WebDAV goes through HTTP proxies only, not " + ProxyType + ".");
                }

                var webProxy = new WebProxy(ProxyHost, ProxyPort);
                if (!string.IsNullOrEmpty(ProxyUser))
                {
                    webProxy.Credentials = new NetworkCredential(ProxyUser, AskProxyPassword() ?? string.Empty);
                }

                proxy = webProxy;
            }

            if (!string.IsNullOrEmpty(User))
            {
                credentials = new NetworkCredential(User, AskPassword() ?? string.Empty);
            }

            root = (UseSsl ? "https://" : "http://") + host + ":" + port;
            HomeDir = "/";
            Send("PROPFIND", "/", "0").Dispose();
            open = true;
        }

        protected override Stream OpenRead(string path, TransferMode mode)
        {
            return CreateRequest("GET", path).GetResponse().GetResponseStream();
        }

        protected override Stream OpenWrite(string path, long length, TransferMode mode)
        {
            var request = CreateRequest("PUT", path);
            request.ContentLength = length;
            request.AllowWriteStreamBuffering = false;
            pendingUpload = request;
            return request.GetRequestStream();
        }

        protected override void RenameItem(string path, string newPath)
        {
            var request = CreateRequest("MOVE", path);
            request.Headers["Destination"] = Url(newPath);
            request.Headers["Overwrite"] = "F";
            request.GetResponse().Dispose();
        }

        private HttpWebRequest CreateRequest(string method, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(path));
            request.Method = method;
            request.Credentials = credentials;
            request.PreAuthenticate = credentials != null;
            request.Proxy = proxy;
            if (tunnel != null)
            {
                request.Host = Host + ":" + Port;
            }

            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => VerifyCertificate(certificate, errors);
            LogMessage(LogType.Debug, method + " " + path);
            return request;
        }

        private TransferResult.ListItem[] Find(string path, string depth)
        {
            XDocument document;
            using (var response = Send("PROPFIND", path, depth))
            using (var stream = response.GetResponseStream())
            {
                document = XDocument.Load(stream);
            }

            return document.Descendants(dav + "response").Select(response =>
            {
                var href = Uri.UnescapeDataString((string)response.Element(dav + "href") ?? string.Empty).TrimEnd('/');
                var properties = response.Descendants(dav + "prop").ToList();
                var length = properties.Select(x => (string)x.Element(dav + "getcontentlength")).FirstOrDefault(x => x != null);
                var modified = properties.Select(x => (string)x.Element(dav + "getlastmodified")).FirstOrDefault(x => x != null);
                return new TransferResult.ListItem
                {
                    Name = href.Substring(href.LastIndexOf('/') + 1),
                    IsDirectory = properties.Any(x => x.Element(dav + "resourcetype")?.Element(dav + "collection") != null),
                    Size = long.TryParse(length, out var size) ? size : 0,
                    LastModified = DateTime.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null
                };
            }).ToArray();
        }

        private HttpWebResponse Send(string method, string path, string depth = null)
        {
            var request = CreateRequest(method, path);
            if (depth != null)
            {
                request.Headers["Depth"] = depth;
                var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><propfind xmlns=\"DAV:\"><allprop/></propfind>");
                request.ContentType = "application/xml";
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            return (HttpWebResponse)request.GetResponse();
        }

        private string Url(string path)
        {
            var segments = (path ?? string.Empty).Replace('\\', '/').Split('/').Select(Uri.EscapeDataString);
            return root + "/" + string.Join("/", segments).TrimStart('/');
        }
    }
}
