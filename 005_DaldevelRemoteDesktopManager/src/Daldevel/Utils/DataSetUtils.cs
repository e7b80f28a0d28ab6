using System;

namespace Daldevel.Utils
{
    public static class DataSetUtils
    {
        /// <summary>
        /// True for null, DBNull and values whose text is empty, e.g. a data row cell holding "".
        /// </summary>
        public static bool IsNullOrDBNullOrEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString());
        }
    }
}
