using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    /// <summary>
    /// Whether a Password Manager Pro operation succeeded ("Success") and its message.
    /// </summary>
    public class PMProOperationResult
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
