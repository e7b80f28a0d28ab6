/*
 * Returns a new array of password list items ordered by the chosen priority, or null when given
 * null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Linq;

    public class PasswordListHelper
    {
        public static PasswordListItem[] SortPasswordListItems(PasswordListItem[] items, PasswordListSortPriority sortPriority)
        {
            if (items == null)
            {
                return null;
            }

            switch (sortPriority)
            {
                // ByName orders by the User field; equal keys keep their input order.
                case PasswordListSortPriority.ByName:
                    return items.OrderBy(x => x.User).ToArray();
                case PasswordListSortPriority.ByDescription:
                    return items.OrderBy(x => x.Description).ToArray();
                default:
                    // Any other priority puts higher SortPriority values first, then orders ties
                    // by User.
                    return items.OrderByDescending(x => x.SortPriority).ThenBy(x => x.User).ToArray();
            }
        }
    }
}
