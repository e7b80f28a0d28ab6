/*
 * Describes one account's details from JSON, including its custom fields. The times and status
 * stay unparsed strings that callers must parse, and a reply without a CUSTOM FIELD key leaves the
 * array null.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountDetail
    {
        [JsonProperty("CUSTOM FIELD")]
        public PMProCustomField[] CustomFields { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("LAST ACCESSED TIME")]
        public string LastAccessTime { get; set; }

        [JsonProperty("LAST MODIFIED TIME")]
        public string LastModifiedTime { get; set; }

        [JsonProperty("PASSWDID")]
        public string PasswordID { get; set; }

        [JsonProperty("PASSWORD STATUS")]
        public string PasswordStatus { get; set; }
    }
}
