/*
 * Wraps the single PASSWORD key of a JSON reply as a string.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProPasswordDetail
    {
        [JsonProperty("PASSWORD")]
        public string Password { get; set; }
    }
}
