/*
 * Carries one custom field as read from JSON: column name, label, type and value, all kept as
 * strings exactly as their keys hold them.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProCustomField
    {
        [JsonProperty("CUSTOMFIELDCOLUMNNAME")]
        public string CustomFieldColumnName { get; set; }

        [JsonProperty("CUSTOMFIELDLABEL")]
        public string CustomFieldLabel { get; set; }

        [JsonProperty("CUSTOMFIELDTYPE")]
        public string CustomFieldType { get; set; }

        [JsonProperty("CUSTOMFIELDVALUE")]
        public string CustomFieldValue { get; set; }
    }
}
