using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    /// <summary>
    /// The "operation" of the Password Manager Pro answer that gives the accounts of a resource.
    /// </summary>
    public class PMProResourceAccountListOperation
    {
        [JsonProperty("Details")]
        public PMProResourceAccountListResponseDetail Details { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}
