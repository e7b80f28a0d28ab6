namespace Daldevel.RemoteDesktopManager.Business.Twilio.Model
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// An SMS message as the Twilio REST API returns it. ErrorMessage is set when sending failed
    /// (by Twilio, by the transport, or locally when Twilio is not configured).
    /// </summary>
    public class Message
    {
        [JsonProperty("sid")]
        public string Sid { get; set; }

        [JsonProperty("account_sid")]
        public string AccountSid { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>
        /// queued, sending, sent, failed, delivered, undelivered, receiving or received.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("date_created")]
        public string DateCreatedText { get; set; }

        [JsonProperty("error_code")]
        public int? ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsSuccess => string.IsNullOrEmpty(this.ErrorMessage) && !string.Equals(this.Status, "failed", StringComparison.OrdinalIgnoreCase);
    }
}
