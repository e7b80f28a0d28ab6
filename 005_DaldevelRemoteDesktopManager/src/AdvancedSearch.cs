using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    public class MultiVaultSearchDescriptor
    {

        public SearchItemType SearchItemType { get; set; }

        public MultiVaultSearchDescriptor() { }

    }

    public class SearchDescriptor
    {
        public SearchItemType SearchItemType { get; set; }

        /// <summary>
        /// The base version excludes every connection, so subclasses override it to match entries.
        /// </summary>
        public virtual bool IsIncluded(SearchItemData data, Connection connection)
        {
            return false;
        }
    }
}
