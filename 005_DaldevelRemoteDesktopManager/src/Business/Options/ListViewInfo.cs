/*
 * Wraps an array of GridColumnInfo for a list view, starting as an empty array so a new instance
 * reports zero columns instead of null.
 */
namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public class ListViewInfo
    {
        private GridColumnInfo[] infos = new GridColumnInfo[0];

        public ListViewInfo()
        {
        }

        public GridColumnInfo[] Infos
        {
            get
            {
                return infos;
            }
            set
            {
                infos = value;
            }
        }
    }
}
