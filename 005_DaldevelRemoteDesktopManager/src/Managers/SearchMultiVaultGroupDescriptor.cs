namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Search criterion of a search across vaults: the folder.
    /// </summary>
    public class SearchMultiVaultGroupDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultGroupDescriptor()
        {
            this.SearchItemType = SearchItemType.GroupName;
        }
    }
}
