/*
 * Top-level JSON reply whose lowercase operation key deserializes into a PMProResourcesOperation.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourcesResponse
    {
        [JsonProperty("operation")]
        public PMProResourcesOperation Operation { get; set; }
    }
}
