namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The server role criterion. Entries hold no server role in this version, so, as the base
    /// descriptor, it matches none.
    /// </summary>
    public class SearchServerRoleDescriptor : SearchDescriptor
    {
        public SearchServerRoleDescriptor()
        {
            this.SearchItemType = SearchItemType.ServerRole;
        }
    }
}
