using System;
using System.Data;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the fields of a database row as .NET values. A missing column or a null value gives
    /// the default given (or the type's empty value), whatever the database stored it as.
    /// </summary>
    public static class DataRowHelper
    {
        public static bool GetBoolField(DataRow row, string name, bool defaultValue = false)
        {
            var value = GetValue(row, name);
            switch (value)
            {
                case null:
                    return defaultValue;
                case bool boolValue:
                    return boolValue;
                case string text:
                    return bool.TryParse(text, out var parsed) ? parsed : text.Trim() == "1";
                default:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
        }

        public static DateTime GetDateTimeField(DataRow row, string name)
        {
            return GetNullableDateTimeField(row, name) ?? DateTime.MinValue;
        }

        public static Guid GetGuidField(DataRow row, string name)
        {
            var value = GetValue(row, name);
            switch (value)
            {
                case Guid guid:
                    return guid;
                case byte[] bytes when bytes.Length == 16:
                    return new Guid(bytes);
                case string text:
                    return Guid.TryParse(text, out var parsed) ? parsed : Guid.Empty;
                default:
                    return Guid.Empty;
            }
        }

        public static int GetIntField(DataRow row, string name, int defaultValue = 0)
        {
            var value = GetValue(row, name);
            if (value == null)
            {
                return defaultValue;
            }

            return value is string text ? (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : defaultValue) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static DateTime? GetNullableDateTimeField(DataRow row, string name)
        {
            var value = GetValue(row, name);
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime;
                case string text:
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
                default:
                    return null;
            }
        }

        public static string GetNullableStringField(DataRow row, string name)
        {
            return GetValue(row, name)?.ToString();
        }

        public static string GetStringField(DataRow row, string name)
        {
            return GetNullableStringField(row, name) ?? string.Empty;
        }

        private static object GetValue(DataRow row, string name)
        {
            if (row == null || !row.Table.Columns.Contains(name))
            {
                return null;
            }

            var value = row[name];
            return value == DBNull.Value ? null : value;
        }
    }
}
