namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Search criterion of a search across vaults: the date of last change.
    /// </summary>
    public class SearchMultiVaultLastUpdateDateDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultLastUpdateDateDescriptor()
        {
            this.SearchItemType = SearchItemType.ModificationDate;
        }
    }
}
