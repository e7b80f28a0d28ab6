/*
 * Describes one resource from a JSON reply together with its accounts and custom fields.
 * Newtonsoft.Json fills each property from the matching upper-case key. A key missing from the
 * reply leaves its property null, and every scalar, the ID included, stays a string.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountListResponseDetail
    {
        [JsonProperty("ACCOUNT LIST")]
        public PMProAccount[] Accounts { get; set; }

        [JsonProperty("CUSTOM FIELD")]
        public PMProCustomField[] CustomFields { get; set; }

        [JsonProperty("DNS NAME")]
        public string DSNName { get; set; }

        [JsonProperty("DEPARTMENT")]
        public string Department { get; set; }

        [JsonProperty("LOCATION")]
        public string Location { get; set; }

        [JsonProperty("PASSWORD POLICY")]
        public string PasswordPolicy { get; set; }

        [JsonProperty("RESOURCE DESCRIPTION")]
        public string ResourceDescription { get; set; }

        /// <summary>
        /// The resource ID arrives as a string, not a number, so any comparison with other IDs is
        /// textual.
        /// </summary>
        [JsonProperty("RESOURCE ID")]
        public string ResourceID { get; set; }

        [JsonProperty("RESOURCE NAME")]
        public string ResourceName { get; set; }

        [JsonProperty("RESOURCE OWNER")]
        public string ResourceOwner { get; set; }

        [JsonProperty("RESOURCE TYPE")]
        public string ResourceType { get; set; }

        [JsonProperty("RESOURCE URL")]
        public string ResourceURL { get; set; }
    }
}
