// Stand-in for a Password Manager Pro server (an outside server, not here): a small HTTP service on
// 127.0.0.1 that answers the REST calls of its JSON API that the PMPro credential makes (the
// resources, a resource's accounts, an account's details and its password), each with the user's
// AUTHTOKEN. Its users are kept in the local "pmpro" data (see Stubs.LocalData): [{ "Token",
// "Resources": [{ "ResourceID", "ResourceName", "Description", "Accounts": [{ "AccountID",
// "AccountName", "Password" }] }] }].
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs.PMPro
{
    public static class PMProService
    {
        /// <summary>
        /// Starts the service on the port (0: a free one) and gives its address.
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
                    var body = Encoding.UTF8.GetBytes(new JObject { ["operation"] = Answer(context.Request) }.ToString());
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return "http://127.0.0.1:" + port;
        }

        private static JObject Answer(HttpListenerRequest request)
        {
            var user = LocalData.Read("pmpro").OfType<JObject>().FirstOrDefault(u => (string)u["Token"] == request.QueryString["AUTHTOKEN"]);
            if (user == null)
            {
                return Result("Failed", "Invalid API key received.");
            }
            // /restapi/json/v1/resources[/{resourceID}/accounts[/{accountID}[/password]]]
            var path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(3).ToArray();
            var resources = (user["Resources"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
            if (path.Length == 1)
            {
                return Result("Success", "Resources fetched", new JArray(resources.Select(r => new JObject { ["RESOURCE ID"] = r["ResourceID"], ["RESOURCE NAME"] = r["ResourceName"],
                    ["RESOURCE DESCRIPTION"] = r["Description"] ?? string.Empty, ["NOOFACCOUNTS"] = (r["Accounts"] as JArray ?? new JArray()).Count.ToString() })));
            }
            var resource = resources.FirstOrDefault(r => (string)r["ResourceID"] == path[1]);
            if (resource == null)
            {
                return Result("Failed", "Resource not found.");
            }
            var accounts = (resource["Accounts"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
            if (path.Length == 3)
            {
                return Result("Success", "Accounts fetched", new JObject { ["RESOURCE ID"] = resource["ResourceID"], ["RESOURCE NAME"] = resource["ResourceName"],
                    ["RESOURCE DESCRIPTION"] = resource["Description"] ?? string.Empty, ["ACCOUNT LIST"] = new JArray(accounts.Select(a => new JObject
                    {
                        ["ACCOUNT ID"] = a["AccountID"], ["ACCOUNT NAME"] = a["AccountName"], ["PASSWDID"] = a["AccountID"], ["PASSWORD STATUS"] = "****"
                    })) });
            }
            var account = accounts.FirstOrDefault(a => (string)a["AccountID"] == path[3]);
            if (account == null)
            {
                return Result("Failed", "Account not found.");
            }
            return path.Length == 5
                ? Result("Success", "Password fetched", new JObject { ["PASSWORD"] = account["Password"] })
                : Result("Success", "Account details fetched", new JObject { ["DESCRIPTION"] = string.Empty, ["PASSWDID"] = account["AccountID"], ["PASSWORD STATUS"] = "****" });
        }

        private static JObject Result(string status, string message, JToken details = null)
        {
            var operation = new JObject { ["result"] = new JObject { ["status"] = status, ["message"] = message } };
            if (details != null)
            {
                operation["Details"] = details;
            }
            return operation;
        }
    }
}
