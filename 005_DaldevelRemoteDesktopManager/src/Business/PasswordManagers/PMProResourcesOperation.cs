using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    /// <summary>
    /// The "operation" of the Password Manager Pro answer that gives the resources.
    /// </summary>
    public class PMProResourcesOperation
    {
        [JsonProperty("Details")]
        public PMProResourcesDetail[] Details { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}
