using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class SortableBindingListExtensions
    {
        public static SortableBindingList<T> ToSortableBindingList<T>(this IEnumerable<T> items)
        {
            return new SortableBindingList<T>(items);
        }
    }
}
