// Stand-in for the maker's account sign-in server (an OpenID Connect provider), which is not here:
// a small HTTP service on 127.0.0.1 with discovery, its signing key (JWKS), the device
// authorization flow (its verification page is a plain form: user name and password), the token
// endpoint (device code, refresh token and password grants), user information and the account's
// encryption context. Its users are those of the local "signin" data (see Stubs.LocalData), each
// {"UserName", "Password"}; a user's X25519 key pair is made at its first sign-in and kept there. A
// client that sends a "public_key" gets the user's private key sealed to it in the identity token's
// "private_key" claim. A wrong user name or password is refused. Start it with Start(port) (the
// README says how); the program's option DaldevelAccountUrl points at its address.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace Stubs.SignIn
{
    public static class SignInService
    {
        private const string DataName = "signin";
        private static readonly object Lock = new object();
        private static readonly RSA SigningKey = RSA.Create(2048);
        private static readonly Dictionary<string, JObject> devices = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();

        /// <summary>
        /// Starts the service on that port of 127.0.0.1 (0: a free one) and gives its address (no
        /// trailing slash), which is also kept in the local "signin-service" data for the
        /// stand-ins of the servers that trust it.
        /// </summary>
        public static string Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var issuer = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(issuer + "/");
            listener.Start();
            LocalData.Write("signin-service", new JArray(issuer));
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    try
                    {
                        lock (Lock)
                        {
                            Answer(context, issuer);
                        }
                    }
                    catch (Exception ex)
                    {
                        Reply(context.Response, 500, new JObject { ["error"] = ex.Message });
                    }
                }
            });
            return issuer;
        }

        /// <summary>
        /// The user information that the service gives for the bearer token that the client's
        /// handler adds (as a server that trusts the sign-in asks it); null when it is refused or
        /// the service is not reached.
        /// </summary>
        public static JObject GetUserInfo(HttpClient client)
        {
            try
            {
                // Off the caller's thread: the client's handlers await on the caller's context.
                var response = Task.Run(() => client.GetAsync(LocalData.Read("signin-service").Last() + "/connect/userinfo")).GetAwaiter().GetResult();
                return response.IsSuccessStatusCode ? JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Answer(HttpListenerContext context, string issuer)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var form = HttpUtility.ParseQueryString(request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : string.Empty);

            if (path == "/.well-known/openid-configuration")
            {
                Reply(context.Response, 200, new JObject
                {
                    ["issuer"] = issuer,
                    ["jwks_uri"] = issuer + "/jwks",
                    ["authorization_endpoint"] = issuer + "/connect/authorize",
                    ["token_endpoint"] = issuer + "/connect/token",
                    ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                    ["device_authorization_endpoint"] = issuer + "/connect/deviceauthorization",
                    ["grant_types_supported"] = new JArray("urn:ietf:params:oauth:grant-type:device_code", "refresh_token", "password"),
                    ["id_token_signing_alg_values_supported"] = new JArray("RS256")
                });
            }
            else if (path == "/jwks")
            {
                var parameters = SigningKey.ExportParameters(false);
                Reply(context.Response, 200, new JObject
                {
                    ["keys"] = new JArray(new JObject { ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = "signin", ["n"] = Base64UrlEncoder.Encode(parameters.Modulus), ["e"] = Base64UrlEncoder.Encode(parameters.Exponent) })
                });
            }
            else if (path == "/connect/deviceauthorization")
            {
                var userCode = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
                var deviceCode = Guid.NewGuid().ToString("N");
                devices[deviceCode] = new JObject { ["UserCode"] = userCode, ["ClientId"] = form["client_id"], ["PublicKey"] = form["public_key"], ["LoginHint"] = form["login_hint"] };
                Reply(context.Response, 200, new JObject
                {
                    ["device_code"] = deviceCode,
                    ["user_code"] = userCode,
                    ["verification_uri"] = issuer + "/device?user_code=" + userCode,
                    ["expires_in"] = 300,
                    ["interval"] = 1
                });
            }
            else if (path == "/device")
            {
                var userCode = form["user_code"] ?? request.QueryString["user_code"];
                var device = devices.Values.FirstOrDefault(d => (string)d["UserCode"] == userCode);
                string message;
                if (device == null)
                {
                    message = "This code is not known or has expired.";
                }
                else if (request.HttpMethod != "POST")
                {
                    message = "Sign in to approve the code " + userCode + ".";
                }
                else if (FindUser(form["username"], form["password"]) is JObject user)
                {
                    device["UserId"] = (string)user["Id"];
                    Page(context.Response, "You are signed in as " + HttpUtility.HtmlEncode((string)user["UserName"]) + ". You may close this window.", null, null);
                    return;
                }
                else
                {
                    message = "The user name or the password is wrong.";
                }
                Page(context.Response, message, userCode, form["username"] ?? (string)device?["LoginHint"]);
            }
            else if (path == "/connect/token")
            {
                JObject user = null;
                string publicKey = null;
                var clientId = form["client_id"];
                switch (form["grant_type"])
                {
                    case "urn:ietf:params:oauth:grant-type:device_code":
                        if (!devices.TryGetValue(form["device_code"] ?? string.Empty, out var device) || (string)device["ClientId"] != clientId)
                        {
                            Reply(context.Response, 400, new JObject { ["error"] = "invalid_grant" });
                            return;
                        }
                        if (device["UserId"] == null)
                        {
                            Reply(context.Response, 400, new JObject { ["error"] = "authorization_pending" });
                            return;
                        }
                        devices.Remove(form["device_code"]);
                        user = Users().FirstOrDefault(u => (string)u["Id"] == (string)device["UserId"]);
                        publicKey = (string)device["PublicKey"];
                        break;
                    case "refresh_token":
                        user = Users().FirstOrDefault(u => u["RefreshTokens"] is JArray tokens && tokens.Any(t => (string)t == form["refresh_token"]));
                        break;
                    case "password":
                        user = FindUser(form["username"], form["password"]);
                        break;
                }
                if (user == null)
                {
                    Reply(context.Response, 400, new JObject { ["error"] = "invalid_grant" });
                    return;
                }
                Reply(context.Response, 200, Tokens(user, issuer, clientId, publicKey, form["refresh_token"]));
            }
            else if (BearerUser(request) is JObject user)
            {
                var info = new JObject { ["sub"] = user["Id"], ["username"] = user["UserName"], ["name"] = user["UserName"], ["email"] = user["UserName"], ["public_key"] = user["PublicKey"] };
                if (path == "/connect/userinfo")
                {
                    Reply(context.Response, 200, info);
                }
                else if (path == "/api/v1/account/encryption-context")
                {
                    Reply(context.Response, 200, new JObject { ["PublicKey"] = user["PublicKey"] });
                }
                else
                {
                    Reply(context.Response, 404, new JObject { ["error"] = "not_found" });
                }
            }
            else
            {
                Reply(context.Response, 401, new JObject { ["error"] = "invalid_token" });
            }
        }

        /// <summary>
        /// New access and refresh tokens (the refresh token given is used up) and an identity
        /// token signed by the service.
        /// </summary>
        private static JObject Tokens(JObject user, string issuer, string clientId, string publicKey, string usedRefreshToken)
        {
            var users = LocalData.Read(DataName);
            var stored = users.OfType<JObject>().First(u => (string)u["Id"] == (string)user["Id"]);
            var refreshTokens = stored["RefreshTokens"] as JArray ?? new JArray();
            refreshTokens.Where(t => (string)t == usedRefreshToken).ToList().ForEach(t => t.Remove());
            var refreshToken = Guid.NewGuid().ToString("N");
            refreshTokens.Add(refreshToken);
            stored["RefreshTokens"] = refreshTokens;
            LocalData.Write(DataName, users);

            var key = new RsaSecurityKey(SigningKey) { KeyId = "signin" };
            // The access token is a signed token too: the clients read the user's name ("usr") from it.
            var accessToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer, clientId, new[] { new Claim("sub", (string)user["Id"]), new Claim("usr", (string)user["UserName"]), new Claim("jti", Guid.NewGuid().ToString("N")) }, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1), new SigningCredentials(key, SecurityAlgorithms.RsaSha256)));
            accessTokens[accessToken] = (string)user["Id"];

            var claims = new List<Claim> { new Claim("sub", (string)user["Id"]), new Claim("username", (string)user["UserName"]), new Claim("name", (string)user["UserName"]) };
            if (!string.IsNullOrEmpty(publicKey))
            {
                var sealedKey = KeySealing.Seal(Convert.FromBase64String((string)user["PrivateKey"]), Base64UrlEncoder.DecodeBytes(publicKey));
                claims.Add(new Claim("private_key", Base64UrlEncoder.Encode(sealedKey)));
            }
            var idToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer, clientId, claims, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1), new SigningCredentials(key, SecurityAlgorithms.RsaSha256)));
            return new JObject { ["access_token"] = accessToken, ["refresh_token"] = refreshToken, ["id_token"] = idToken, ["expires_in"] = 3600, ["token_type"] = "Bearer" };
        }

        private static JObject BearerUser(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? string.Empty;
            var token = header.StartsWith("Bearer ") ? header.Substring(7) : string.Empty;
            return accessTokens.TryGetValue(token, out var userId) ? Users().FirstOrDefault(u => (string)u["Id"] == userId) : null;
        }

        /// <summary>The user with that name and password; null when either is wrong.</summary>
        private static JObject FindUser(string userName, string password)
        {
            return Users().FirstOrDefault(u => string.Equals((string)u["UserName"], userName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(password) && (string)u["Password"] == password);
        }

        /// <summary>The users, each given its id and key pair when it has none yet.</summary>
        private static List<JObject> Users()
        {
            var users = LocalData.Read(DataName);
            var changed = false;
            foreach (var user in users.OfType<JObject>().Where(u => u["Id"] == null || u["PrivateKey"] == null))
            {
                var (privateKey, publicKey) = KeySealing.GenerateKeyPair();
                user["Id"] = user["Id"] ?? Guid.NewGuid().ToString();
                user["PrivateKey"] = Convert.ToBase64String(privateKey);
                user["PublicKey"] = Convert.ToBase64String(publicKey);
                changed = true;
            }
            if (changed)
            {
                LocalData.Write(DataName, users);
            }
            return users.OfType<JObject>().ToList();
        }

        private static void Page(HttpListenerResponse response, string message, string userCode, string userName)
        {
            var html = new StringBuilder("<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1><p>" + HttpUtility.HtmlEncode(message) + "</p>");
            if (userCode != null)
            {
                html.Append("<form method=\"post\" action=\"/device\"><input type=\"hidden\" name=\"user_code\" value=\"" + HttpUtility.HtmlAttributeEncode(userCode) + "\">")
                    .Append("<p><label>User name <input name=\"username\" autofocus value=\"" + HttpUtility.HtmlAttributeEncode(userName ?? string.Empty) + "\"></label></p>")
                    .Append("<p><label>Password <input name=\"password\" type=\"password\"></label></p>")
                    .Append("<p><input type=\"submit\" value=\"Sign in\"></p></form>");
            }
            var data = Encoding.UTF8.GetBytes(html.Append("</body></html>").ToString());
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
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
