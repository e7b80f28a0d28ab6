using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Matches the entries that are favorites (or, with the criterion's value off, those that
    /// are not).
    /// </summary>
    public class SearchIsFavoriteDescriptor : SearchDescriptor
    {
        public SearchIsFavoriteDescriptor()
        {
            this.SearchItemType = SearchItemType.IsFavorite;
        }

        public override bool IsIncluded(SearchItemData data, Connection connection)
        {
            return FavoriteManager.IsFavorite(connection, FavoriteView.All) == data.BoolValue;
        }
    }
}
