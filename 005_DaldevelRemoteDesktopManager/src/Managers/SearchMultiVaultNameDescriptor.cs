namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Search criterion of a search across vaults: the entry name.
    /// </summary>
    public class SearchMultiVaultNameDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultNameDescriptor()
        {
            this.SearchItemType = SearchItemType.Name;
        }
    }
}
