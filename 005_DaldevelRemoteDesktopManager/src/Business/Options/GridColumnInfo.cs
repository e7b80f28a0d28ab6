/*
 * Holds one grid column's name, width and visibility as a plain settable record; the parameterless
 * constructor leaves Name null, Width 0 and Visible false, and ListViewInfo keeps an array of
 * these.
 */
namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public class GridColumnInfo
    {
        public GridColumnInfo()
        {

        }

        public GridColumnInfo(string name, int width, bool visible)
        {
            Name = name;
            Visible = visible;
            Width = width;
        }

        public string Name
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        public int Width
        {
            get;
            set;
        }
    }
}
