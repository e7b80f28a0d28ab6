namespace Daldevel.RemoteDesktopManager.Business.Twilio.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// A Twilio account as the REST API returns it. ErrorMessage is set when the account could not
    /// be read (bad SID or token, no connection).
    /// </summary>
    public class Account
    {
        [JsonProperty("sid")]
        public string Sid { get; set; }

        [JsonProperty("friendly_name")]
        public string FriendlyName { get; set; }

        /// <summary>
        /// active, suspended or closed.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonIgnore]
        public int? ErrorCode { get; set; }

        [JsonIgnore]
        public string ErrorMessage { get; set; }
    }
}
