namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The criteria of a search across vaults; an entry must meet all of them.
    /// </summary>
    public class MultiVaultSearchItemParameters
    {
        public MultiVaultSearchItemData[] Data { get; set; } = new MultiVaultSearchItemData[0];
    }
}
