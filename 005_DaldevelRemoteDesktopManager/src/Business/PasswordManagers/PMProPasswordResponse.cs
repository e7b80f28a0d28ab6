/*
 * Top-level JSON reply whose lowercase operation key deserializes into a PMProPasswordOperation.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProPasswordResponse
    {
        [JsonProperty("operation")]
        public PMProPasswordOperation Operation { get; set; }
    }
}
