/*
 * Top-level JSON reply for account details; its lowercase operation key deserializes into a
 * PMProResourceAccountDetailsOperation.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountDetailsResponse
    {
        [JsonProperty("operation")]
        public PMProResourceAccountDetailsOperation Operation { get; set; }
    }
}
