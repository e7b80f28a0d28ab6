using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry sent to the browser extension: its credentials and the page elements to fill.
    /// </summary>
    public class HttpBrowserLinkerResponseEntry
    {
        [JsonProperty("customJavascript")]
        public string CustomJavascript { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("domainHtmlElementName")]
        public string DomainHtmlElementName { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("mustRetrievePassword")]
        public bool MustRetrievePassword { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("otp")]
        public string Otp { get; set; }

        [JsonProperty("otpHtmlElementName")]
        public string OtpHtmlElementName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("passwordHtmlElementName")]
        public string PasswordHtmlElementName { get; set; }

        [JsonProperty("submitHtmlElementName")]
        public string SubmitHtmlElementName { get; set; }

        [JsonProperty("usernameHtmlElementName")]
        public string UsernameHtmlElementName { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("webCustomAutoFillHtmlItem")]
        public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
    }
}
