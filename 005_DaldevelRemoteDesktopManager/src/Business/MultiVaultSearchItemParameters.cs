namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The criteria of a search across vaults; an entry must meet all of them.
    /// </summary>
    public class MultiVaultSearchItemParameters
    {
        public MultiVaultSearchItemData[] Data { get; set; } = new MultiVaultSearchItemData[0];

        /// <summary>
        /// Whether the user's private vault is searched too (it is, unless turned off).
        /// </summary>
        public bool IncludePrivateVault { get; set; } = true;
    }
}
