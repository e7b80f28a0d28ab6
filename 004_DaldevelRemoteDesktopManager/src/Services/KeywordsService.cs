using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Facade over KeywordsManager.
    /// </summary>
    public class KeywordsService : IKeywordsService
    {
        public string ServiceName => "KeywordsService";

        /// <summary>
        /// Insert and/or remove keyword to the list
        /// </summary>
        /// <param name="currentKeywords">the parameter to set to ''[CURRENT_KEYWORDS]'', you can also append/prepend followed by the desired keywords</param>
        /// <returns></returns>
        public Keyword[] GetKeywords(string currentKeywords)
        {
            // The token [CURRENT_KEYWORDS] in the input stands for the existing keywords, so text
            // before or after it prepends or appends.
            return KeywordsManager.GetKeywords(currentKeywords);
        }

        /// <summary>
        /// Insert and/or remove keyword to the list
        /// </summary>
        /// <param name="currentKeywords">the parameter to set to ''[CURRENT_KEYWORDS]'', you can also append/prepend followed by the desired keywords</param>
        /// <param name="connections"></param>
        /// <returns></returns>
        public SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections)
        {
            // Returns a sortable binding list for UI binding, built with the given connections
            // taken into account.
            return KeywordsManager.GetKeywords(currentKeywords, connections);
        }
    }
}
