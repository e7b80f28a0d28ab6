// Stand-in for Daldevel.WaykDen, the client of the maker's Wayk Den server (not here). Each Den
// lives in the local "waykden" data (see Stubs.LocalData): [{ "Url", "Authority", "ClientId",
// "RedirectUri", "Scope": [...], "MachineGroups": [{ "Id", "Name" }], "Servers": [{ "Id",
// "MachineName", "DisplayName", "UserAgent", "DenId", "GroupId", "ConnectionState", "LastSeen" }] }].
// Credential signs in through the caller's IWebAuthenticationProvider with the Den's login
// parameters and keeps the refresh token in the caller's ITokenStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Daldevel.WaykDen.Credentials;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.WaykDen
{
    public class WaykDenException : Exception
    {
        public WaykDenException(string message) : base(message)
        {
        }
    }

    public class WaykDenResponseException : WaykDenException
    {
        public WaykDenResponseException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    internal static class DenStore
    {
        internal static JObject Find(Uri denUri)
        {
            var url = denUri?.GetLeftPart(UriPartial.Authority);
            return LocalData.Read("waykden").OfType<JObject>().FirstOrDefault(d =>
                       Uri.TryCreate((string)d["Url"], UriKind.Absolute, out var uri) && uri.GetLeftPart(UriPartial.Authority) == url)
                   ?? throw new WaykDenException("Unable to reach the Den at " + denUri);
        }
    }
}

namespace Daldevel.WaykDen.Credentials
{
    public interface IToken
    {
        string AccessToken { get; }

        int ExpiresInSeconds { get; }

        string RefreshToken { get; }
    }

    public interface ITokenStore
    {
        string Get();

        void Remove();

        void Store(string token);
    }

    public class LoginAuthenticationParameters
    {
        public string Authority { get; set; }

        public string RedirectUri { get; set; }

        public string ClientId { get; set; }

        public List<string> Scope { get; set; } = new List<string>();
    }

    public interface IWebAuthenticationProvider
    {
        void Init(LoginAuthenticationParameters parameters);

        (string username, string refreshToken) Authenticate(string defaultUser);

        IToken GetAccessToken(string refreshToken);
    }

    public class Credential
    {
        private readonly IWebAuthenticationProvider provider;
        private readonly ITokenStore store;
        private IToken token;
        private DateTime expiry;

        public Credential(IWebAuthenticationProvider provider, ITokenStore store)
        {
            this.provider = provider;
            this.store = store;
        }

        public event Action<LoginAuthenticationParameters> Initializing;

        public event Action<bool, string> Authenticated;

        public bool ForcePrompt { get; set; }

        public Uri DenUri { get; private set; }

        public string User { get; private set; }

        public bool IsAuthenticated => token != null;

        /// <summary>
        /// Signs in to the Den: with the stored refresh token unless ForcePrompt, else through the
        /// provider's sign-in.
        /// </summary>
        public void Init(Uri denUri, string userName = null)
        {
            DenUri = denUri;
            User = userName;
            var den = DenStore.Find(denUri);
            var parameters = new LoginAuthenticationParameters
            {
                Authority = (string)den["Authority"],
                RedirectUri = (string)den["RedirectUri"],
                ClientId = (string)den["ClientId"],
                Scope = den["Scope"]?.ToObject<List<string>>() ?? new List<string>()
            };
            Initializing?.Invoke(parameters);
            provider.Init(parameters);

            token = null;
            var refreshToken = ForcePrompt ? null : store.Get();
            if (!string.IsNullOrEmpty(refreshToken))
            {
                Take(provider.GetAccessToken(refreshToken));
            }
            if (token == null)
            {
                var (user, newRefreshToken) = provider.Authenticate(userName);
                if (!string.IsNullOrEmpty(newRefreshToken))
                {
                    User = user ?? userName;
                    Take(provider.GetAccessToken(newRefreshToken));
                }
            }
            Authenticated?.Invoke(IsAuthenticated, User);
        }

        public void Uninit()
        {
            token = null;
            store.Remove();
        }

        /// <summary>
        /// The access token, renewed with the refresh token once it has expired; null when not
        /// signed in.
        /// </summary>
        public string GetAccessToken()
        {
            if (token != null && DateTime.UtcNow >= expiry)
            {
                Take(provider.GetAccessToken(token.RefreshToken));
            }
            return token?.AccessToken;
        }

        private void Take(IToken newToken)
        {
            token = string.IsNullOrEmpty(newToken?.AccessToken) ? null : newToken;
            if (token != null)
            {
                expiry = DateTime.UtcNow.AddSeconds(token.ExpiresInSeconds);
                store.Store(token.RefreshToken);
            }
        }
    }
}
