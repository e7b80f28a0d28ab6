/*
 * Summarizes one resource from a JSON list reply. NOOFACCOUNTS, the account count, stays a string
 * like every other field, so callers must parse it before doing arithmetic.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourcesDetail
    {
        [JsonProperty("NOOFACCOUNTS")]
        public string NoOfAccounts { get; set; }

        [JsonProperty("RESOURCE DESCRIPTION")]
        public string ResourceDescription { get; set; }

        [JsonProperty("RESOURCE ID")]
        public string ResourceID { get; set; }

        [JsonProperty("RESOURCE NAME")]
        public string ResourceName { get; set; }

        [JsonProperty("RESOURCE TYPE")]
        public string ResourceType { get; set; }
    }
}
