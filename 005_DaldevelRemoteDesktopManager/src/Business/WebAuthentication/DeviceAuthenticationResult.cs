/*
 * Maps the JSON reply of an OAuth device authorization request: the device and user codes, the
 * verification URI, the polling interval, and an expiry. A private converter turns the expiry from
 * relative seconds into an absolute UTC time.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class DeviceAuthenticationResult
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty("expires_in")]
        [JsonConverter(typeof(ExpiresInSecondsConverter))]
        public DateTimeOffset ExpiresIn { get; set; }

        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        [JsonProperty("verification_uri")]
        public string VerificationURI { get; set; }

        private class ExpiresInSecondsConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTimeOffset);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Computed at deserialization time, so an expires_in of 600 gives UtcNow plus 600
                // seconds; a numeric string is parsed with the invariant culture.
                double seconds = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                return DateTimeOffset.UtcNow.AddSeconds(seconds);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Writing turns this back into remaining seconds, truncated and clamped at zero,
                // so an already expired value writes 0.
                double remaining = (((DateTimeOffset)value) - DateTimeOffset.UtcNow).TotalSeconds;
                writer.WriteValue((long)Math.Max(0, remaining));
            }
        }
    }
}
