/*
 * Top-level JSON reply listing a resource's accounts, with the lowercase operation key mapped to a
 * PMProResourceAccountListOperation.
 */
using Daldevel.RemoteDesktopManager.Managers;

using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountListResponse
    {
        [JsonProperty("operation")]
        public PMProResourceAccountListOperation Operation { get; set; }
    }
}
