using IdentityModel.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    /// <summary>
    /// Device authorization response: UserCode and VerificationURI are shown to the user,
    /// DeviceCode is used when polling for the token.
    /// </summary>
    public class DeviceAuthenticationResult
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty("expires_in")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset ExpiresIn { get; set; }

        /// <summary>
        /// Seconds to wait between token polls.
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        [JsonProperty("verification_uri")]
        public string VerificationURI { get; set; }
    }
}
