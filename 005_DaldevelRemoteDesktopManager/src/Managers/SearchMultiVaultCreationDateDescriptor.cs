namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Search criterion of a search across vaults: the creation date.
    /// </summary>
    public class SearchMultiVaultCreationDateDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultCreationDateDescriptor()
        {
            this.SearchItemType = SearchItemType.CreationDate;
        }
    }
}
