/*
 * Saved searches are built around SearchItemParameters, which can be created, edited, checked by
 * name, and exported to or imported from a path. Search runs one set of parameters and returns
 * matching Connection objects. EditSavedSearch takes both the old and the new parameters and
 * returns a SearchItemParameters.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAdvancedSearchService : IService
    {
        void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description);
        SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description);
        void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters);
        SearchDescriptor GetDescriptor(SearchItemType searchItemType);
        void ImportSearchParameters(string path);
        bool IsSearchParametersExists(string name);
        Connection[] Search(SearchItemParameters parameters);
    }
}
