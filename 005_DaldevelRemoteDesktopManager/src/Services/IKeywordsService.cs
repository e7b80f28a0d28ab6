/*
 * Service contract that returns Keyword values for a keyword string: an array, or a sortable
 * binding list when connections are also given.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface IKeywordsService : IService
    {
        Keyword[] GetKeywords(string currentKeywords);

        SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections);
    }
}
