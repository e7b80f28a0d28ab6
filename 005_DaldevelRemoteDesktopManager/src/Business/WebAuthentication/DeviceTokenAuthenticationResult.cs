/*
 * Holds the token endpoint's JSON reply while polling in the device flow: tokens, scope, type and
 * lifetime on success, or an error code otherwise.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class DeviceTokenAuthenticationResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; internal set; }

        [JsonProperty("error")]
        public string Error { get; internal set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; internal set; }

        [JsonProperty("id_token")]
        public string IDToken { get; internal set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; internal set; }

        [JsonProperty("scope")]
        public string Scope { get; internal set; }

        public bool Success
        {
            // True whenever error is null or empty, whether or not any token came back.
            get { return string.IsNullOrEmpty(Error); }
        }

        [JsonProperty("token_type")]
        public string TokenType { get; internal set; }
    }
}
