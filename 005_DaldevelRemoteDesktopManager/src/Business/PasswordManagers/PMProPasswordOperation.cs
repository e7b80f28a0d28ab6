using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    /// <summary>
    /// The "operation" of the Password Manager Pro answer that gives the password of an account.
    /// </summary>
    public class PMProPasswordOperation
    {
        [JsonProperty("Details")]
        public PMProPasswordDetail Details { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}
