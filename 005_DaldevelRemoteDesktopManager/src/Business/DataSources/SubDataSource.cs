/*
 * Base for sub data sources, holding a settable Parent data source and static helpers that turn
 * values into database parameter values, using DBNull.Value for missing input.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SubDataSource
    {
        public BaseConnectionDataSource Parent { get; set; }

        protected static object ToDBGuid(string value)
        {
            if (string.IsNullOrEmpty(value))
                return DBNull.Value;

            // Text that does not parse as a GUID, such as "abc", also becomes DBNull.Value instead
            // of throwing.
            if (Guid.TryParse(value, out var guid))
                return guid;

            return DBNull.Value;
        }

        protected static object ToDBString(string value, int maxLength = 0)
        {
            if (value == null)
                return DBNull.Value;

            if (maxLength <= 0)
                return value;

            // A string is cut only when its length reaches maxLength: with maxLength 5, "abcdefg"
            // becomes "abcde", and zero or a negative value means no limit.
            if (value.Length < maxLength)
                return value;

            return value.Substring(0, maxLength);
        }

        protected static object ToDBString(Guid? guidValue)
        {
            if (guidValue == null)
                return DBNull.Value;

            return guidValue.Value;
        }
    }
}
