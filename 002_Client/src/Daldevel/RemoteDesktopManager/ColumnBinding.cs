/*
 * Plain data describing one grid column: the bound property, header, name, whether it is editable
 * and an optional width; the image variant adds one flag.
 */
using System.Linq.Expressions;

namespace Daldevel.RemoteDesktopManager
{
    public class ColumnBinding
    {
        public string DataPropertyName { get; set; }
        public bool Editable { get; set; }
        public string HeaderText { get; set; }
        public string Name { get; set; }
        public float? Width { get; set; }
    }

    public class ImageColumnBinding : ColumnBinding
    {
        #region Properties

        public bool FromConnectionID { get; set; }

        #endregion
    }
}
