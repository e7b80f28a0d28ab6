/*
 * Holds one account entry from a JSON reply; Newtonsoft.Json maps each upper-case, space-separated
 * key onto a string property, so status and favourite flags stay raw strings.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProAccount
    {
        [JsonProperty("ACCOUNT ID")]
        public string AccountID { get; set; }

        [JsonProperty("ACCOUNT NAME")]
        public string AccountName { get; set; }

        [JsonProperty("ISFAVPASS")]
        public string IsFavPass { get; set; }

        [JsonProperty("PASSWDID")]
        public string PasswordID { get; set; }

        [JsonProperty("PASSWORD STATUS")]
        public string PasswordStatus { get; set; }
    }
}
