// Stand-in for Daldevel.ADAL, the maker's Azure AD sign-in library: the OAuth 2 authorization
// code flow with a token cache. AcquireTokenAsync answers from the cache while its token is
// valid; else it opens the authorize page in the caller's IWebUI, takes the code from the
// redirect and redeems it at the token endpoint. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Daldevel.ADAL
{
    public delegate void WebUIDelegate(IWebUI sender);

    public delegate void WebUINavigationDelegate(IWebUI sender, Uri uri, string html);

    public interface IWebUI
    {
        event WebUIDelegate OnClosing;

        event WebUINavigationDelegate OnNavigating;

        void Open(string url);

        void Close();
    }

    public class UserInfo
    {
        public string DisplayableId { get; set; }

        public string UniqueId { get; set; }
    }

    public class AuthenticationResult
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTimeOffset ExpiresOn { get; set; }

        public UserInfo UserInfo { get; set; }
    }

    public class AdalException : Exception
    {
        public AdalException(string message) : base(message)
        {
        }
    }

    public class TokenCache
    {
        private readonly object cacheLock = new object();

        protected Dictionary<string, AuthenticationResult> Entries { get; set; } = new Dictionary<string, AuthenticationResult>();

        public void ClearTokens()
        {
            ExecuteLocked(() => Entries.Clear());
            HandleCacheChanged();
        }

        internal AuthenticationResult Find(string key)
        {
            AuthenticationResult result = null;
            ExecuteLocked(() => Entries.TryGetValue(key, out result));
            return result;
        }

        internal void Store(string key, AuthenticationResult result)
        {
            ExecuteLocked(() => Entries[key] = result);
            HandleCacheChanged();
        }

        protected virtual void HandleCacheChanged()
        {
        }

        protected void ExecuteLocked(Action action)
        {
            lock (cacheLock)
            {
                action();
            }
        }
    }

    public class AuthenticationContext
    {
        private readonly Uri authority;
        private readonly string resource;
        private readonly string clientId;
        private readonly Uri redirectUri;
        private readonly string userName;

        public AuthenticationContext(Uri instance, string tenantId, string resource, string clientId, Uri redirectUri, string userName, TokenCache tokenCache)
        {
            authority = new Uri(instance, (tenantId ?? "common") + "/oauth2/");
            this.resource = resource;
            this.clientId = clientId;
            this.redirectUri = redirectUri;
            this.userName = userName;
            TokenCache = tokenCache;
        }

        public TokenCache TokenCache { get; }

        public async Task<AuthenticationResult> AcquireTokenAsync(IWebUI webUI)
        {
            var key = string.Join("|", resource, clientId, userName ?? string.Empty).ToLowerInvariant();
            var cached = TokenCache?.Find(key);
            if (cached != null && cached.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
            {
                return cached;
            }

            var state = Guid.NewGuid().ToString("N");
            string code = null;
            webUI.OnNavigating += (sender, uri, html) =>
            {
                if (uri.GetLeftPart(UriPartial.Path).TrimEnd('/') != redirectUri.GetLeftPart(UriPartial.Path).TrimEnd('/'))
                {
                    return;
                }
                var query = HttpUtility.ParseQueryString(uri.Query);
                if (query["state"] == state)
                {
                    code = query["code"];
                }
                sender.Close();
            };
            webUI.Open(new Uri(authority, "authorize").AbsoluteUri + "?response_type=code" +
                       "&client_id=" + Uri.EscapeDataString(clientId) +
                       "&redirect_uri=" + Uri.EscapeDataString(redirectUri.ToString()) +
                       "&resource=" + Uri.EscapeDataString(resource) +
                       "&state=" + state +
                       (string.IsNullOrEmpty(userName) ? string.Empty : "&login_hint=" + Uri.EscapeDataString(userName)));
            if (code == null)
            {
                throw new AdalException("The sign-in gave no authorization code.");
            }

            var result = await RedeemAsync(code).ConfigureAwait(false);
            TokenCache?.Store(key, result);
            return result;
        }

        private async Task<AuthenticationResult> RedeemAsync(string code)
        {
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(new Uri(authority, "token"), new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code",
                    ["code"] = code,
                    ["client_id"] = clientId,
                    ["redirect_uri"] = redirectUri.ToString(),
                    ["resource"] = resource
                })).ConfigureAwait(false);
                var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode)
                {
                    throw new AdalException((string)json["error_description"] ?? response.ReasonPhrase);
                }

                var idToken = (string)json["id_token"];
                var claims = string.IsNullOrEmpty(idToken) ? Enumerable.Empty<System.Security.Claims.Claim>() : new JwtSecurityTokenHandler().ReadJwtToken(idToken).Claims;
                return new AuthenticationResult
                {
                    AccessToken = (string)json["access_token"],
                    RefreshToken = (string)json["refresh_token"],
                    ExpiresOn = DateTimeOffset.UtcNow.AddSeconds((double?)json["expires_in"] ?? 3600),
                    UserInfo = new UserInfo
                    {
                        DisplayableId = claims.FirstOrDefault(c => c.Type == "upn" || c.Type == "unique_name")?.Value ?? userName,
                        UniqueId = claims.FirstOrDefault(c => c.Type == "oid")?.Value
                    }
                };
            }
        }
    }
}
