/*
 * Offers a fixed set of search descriptors for a search across several vaults, and runs that
 * search against the current data source. The static constructor fills the descriptor list once,
 * in a fixed order. The UI can read the list through Descriptors or look up one entry by its
 * SearchItemType. It builds parameters from a plain term with CreateFilterSearchParameters and
 * passes them to Search. Search and GetConnectionTypes both send the IDs of every repository in
 * RepositoryManager.Repositories with the request.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System.Collections.Generic;
    using System.Linq;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Kernel;

    public static class MultiVaultAdvancedSearchManager
    {

        #region Members, Properties, Construtors

        /// <summary>
        /// Filled only by the static constructor; the order of the Add calls is the order
        /// Descriptors returns and GetDescriptor scans.
        /// </summary>
        private static readonly List<MultiVaultSearchDescriptor> descriptors = new List<MultiVaultSearchDescriptor>();

        static MultiVaultAdvancedSearchManager()
        {
            descriptors.Add(new SearchMultiVaultNameDescriptor());
            descriptors.Add(new SearchMultiVaultConnectionTypeDescriptor());
            descriptors.Add(new SearchMultiVaultCreationDateDescriptor());
            descriptors.Add(new SearchMultiVaultLastUpdateDateDescriptor());
            descriptors.Add(new SearchMultiVaultGroupDescriptor());
        }

        #endregion

        /// <summary>
        /// Retrieve Searchable item descriptors 
        /// (Used to indicate available search options parameters in the UI)
        /// </summary>        
        public static MultiVaultSearchDescriptor[] Descriptors => descriptors.ToArray();

        /// <summary>
        /// Create a simple search parameters containing the search term.
        /// </summary>        
        public static MultiVaultSearchItemParameters CreateFilterSearchParameters(string searchTerm)
        {
            MultiVaultSearchItemParameters param = new MultiVaultSearchItemParameters();
            // The parameters hold exactly one item of type SearchTerm, with the term passed
            // through unchanged.
            param.Data = new[] { new MultiVaultSearchItemData() { SearchItemType = SearchItemType.SearchTerm, Value = searchTerm } };

            return param;
        }

        /// <summary>
        /// Retrieve all connections type from the different repositories
        /// </summary>        
        public static ConnectionType[] GetConnectionTypes()
        {
            // The repository IDs are taken at call time, so the result follows whatever
            // RepositoryManager.Repositories holds then.
            return DataSourceService.DataSource.GetConnectionTypes(RepositoryManager.Repositories.Select(x => x.ID).ToArray());
        }

        public static MultiVaultSearchDescriptor GetDescriptor(SearchItemType searchItemType)
        {
            // Linear scan that returns the first descriptor with a matching type, or null when no
            // registered descriptor has it.
            foreach (MultiVaultSearchDescriptor d in descriptors)
            {
                if (d.SearchItemType == searchItemType)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Search against defined search parameters item.
        /// </summary>        
        public static Connection[] Search(MultiVaultSearchItemParameters parameters)
        {
            return DataSourceService.DataSource.GetConnectionsWithMultiVaultFilter(RepositoryManager.Repositories.Select(x => x.ID).ToArray(), parameters);
        }
    }
}
