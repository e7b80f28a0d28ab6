using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    /// <summary>
    /// The "operation" of the Password Manager Pro answer that gives the details of an account.
    /// </summary>
    public class PMProResourceAccountDetailsOperation
    {
        [JsonProperty("Details")]
        public PMProResourceAccountDetail Details { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}
