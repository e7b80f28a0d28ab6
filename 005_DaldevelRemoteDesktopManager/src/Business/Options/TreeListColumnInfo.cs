/*
 * Records a tree list column's name, its position among visible columns and its width; the
 * parameterless constructor leaves Name null and both numbers 0.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class TreeListColumnInfo
    {
        public TreeListColumnInfo()
        {
        }

        public TreeListColumnInfo(string name, int visibleIndex, int width)
        {
            Name = name;
            VisibleIndex = visibleIndex;
            Width = width;
        }

        public string Name
        {
            get;
            set;
        }

        public int VisibleIndex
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
