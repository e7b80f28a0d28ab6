namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Search criterion of a search across vaults: the entry type.
    /// </summary>
    public class SearchMultiVaultConnectionTypeDescriptor : MultiVaultSearchDescriptor
    {
        public SearchMultiVaultConnectionTypeDescriptor()
        {
            this.SearchItemType = SearchItemType.ConnectionType;
        }
    }
}
