// Stand-in for a Secret Server (an outside server, not here): a small HTTP service on 127.0.0.1
// that answers the SOAP calls of its web service (SSWebService) that the Secret Server credential
// makes: sign-in with a token, the token check, secret and folder searches, the check-out status,
// the current user and a secret's fields. Its users, folders and secrets are kept in the local
// "secretserver" data (see Stubs.LocalData): [{ "Username", "Password", "Organization", "Domain",
// "Folders": [{ "Id", "Name", "ParentFolderId" }], "Secrets": [{ "Id", "Name", "FolderId",
// "TypeName", "Items": [{ "FieldName", "Value", "IsPassword" }] }] }].
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.SecretServer
{
    public static class SecretServerService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ss = "urn:thesecretserver.com";
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Starts the service on the port (0: a free one) and gives its web service's address.
        /// </summary>
        public static string Start(int port)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    var call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    var body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                        new XElement(Ss + (call.Name.LocalName + "Response"), new XElement(Ss + (call.Name.LocalName + "Result"), Answer(call)))))).ToString());
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return "http://127.0.0.1:" + port + "/webservices/SSWebService.asmx";
        }

        private static object[] Answer(XElement call)
        {
            string Value(string name) => (string)call.Element(Ss + name) ?? string.Empty;
            var users = LocalData.Read("secretserver");
            if (call.Name.LocalName.StartsWith("Authenticate"))
            {
                var user = users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Username"], Value("username"), StringComparison.OrdinalIgnoreCase)
                    && (string)u["Password"] == Value("password") && ((string)u["Organization"] ?? string.Empty) == Value("organization") && ((string)u["Domain"] ?? string.Empty) == Value("domain"));
                if (user == null)
                {
                    return Errors("Login failed.");
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = (string)user["Username"];
                return Errors().Concat(new[] { new XElement(Ss + "Token", token) }).ToArray();
            }

            var current = tokens.TryGetValue(Value("token"), out var name) ? users.OfType<JObject>().FirstOrDefault(u => (string)u["Username"] == name) : null;
            if (current == null)
            {
                return Errors("Invalid token.");
            }
            var secrets = (current["Secrets"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
            var secret = secrets.FirstOrDefault(s => (string)s["Id"] == Value("secretId"));
            switch (call.Name.LocalName)
            {
                case "SearchSecrets":
                    return Errors().Concat(new[] { new XElement(Ss + "SecretSummaries", secrets.Where(s => ((string)s["Name"]).IndexOf(Value("searchTerm"), StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(s => new XElement(Ss + "SecretSummary", new XElement(Ss + "SecretId", (string)s["Id"]), new XElement(Ss + "SecretName", (string)s["Name"]),
                            new XElement(Ss + "SecretTypeName", (string)s["TypeName"]), new XElement(Ss + "SecretTypeId", 0), new XElement(Ss + "FolderId", (string)s["FolderId"] ?? "-1")))) }).ToArray();
                case "SearchFolders":
                    return Errors().Concat(new[] { new XElement(Ss + "Folders", (current["Folders"] as JArray ?? new JArray()).OfType<JObject>()
                        .Select(f => new XElement(Ss + "Folder", new XElement(Ss + "Id", (string)f["Id"]), new XElement(Ss + "Name", (string)f["Name"]), new XElement(Ss + "ParentFolderId", (string)f["ParentFolderId"] ?? "-1")))) }).ToArray();
                case "GetCheckOutStatus":
                    return Errors().Concat(new[] { new XElement(Ss + "IsCheckedOut", false), new XElement(Ss + "CheckOutUserId", 0), new XElement(Ss + "CheckOutMinutesRemaining", 0) }).ToArray();
                case "WhoAmI":
                    return Errors().Concat(new[] { new XElement(Ss + "UserId", users.IndexOf(current) + 1) }).ToArray();
                case "GetSecret":
                case "GetSecretLegacy":
                    if (secret == null)
                    {
                        return Errors("Access Denied").Concat(new[] { new XElement(Ss + "SecretError", new XElement(Ss + "ErrorCode", "ACCESSDENIED"), new XElement(Ss + "ErrorMessage", "Access Denied")) }).ToArray();
                    }
                    return Errors().Concat(new[] { new XElement(Ss + "Secret", new XElement(Ss + "Id", (string)secret["Id"]), new XElement(Ss + "Name", (string)secret["Name"]),
                        new XElement(Ss + "Items", (secret["Items"] as JArray ?? new JArray()).OfType<JObject>().Select(i => new XElement(Ss + "SecretItem", new XElement(Ss + "Value", (string)i["Value"]),
                            new XElement(Ss + "FieldName", (string)i["FieldName"]), new XElement(Ss + "IsFile", false), new XElement(Ss + "IsPassword", (bool?)i["IsPassword"] ?? false))))) }).ToArray();
                default:
                    return Errors();
            }
        }

        private static XElement[] Errors(params string[] errors)
        {
            return new[] { new XElement(Ss + "Errors", errors.Select(e => new XElement(Ss + "string", e))) };
        }
    }
}
