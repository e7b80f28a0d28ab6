using System;
using System.Data;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reads typed column values from a data reader; a DBNull column gives the type's empty value.
    /// </summary>
    public static class DataReaderUtils
    {
        public static DateTime ReadDateTime(this IDataReader reader, int index)
        {
            return reader.ReadNullableDateTime(index) ?? DateTime.MinValue;
        }

        /// <summary>
        /// The column as an enum value; numbers and names are both accepted, DBNull gives the
        /// enum's zero value.
        /// </summary>
        public static T ReadEnum<T>(this IDataReader reader, int index) where T : struct
        {
            if (reader.IsDBNull(index))
            {
                return default(T);
            }

            var value = reader.GetValue(index);
            if (value is string text)
            {
                return (T)Enum.Parse(typeof(T), text, true);
            }

            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value));
        }

        /// <summary>
        /// Guid columns, 16-byte binary columns and text columns are all read; DBNull gives
        /// Guid.Empty.
        /// </summary>
        public static Guid ReadGuid(this IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return Guid.Empty;
            }

            var value = reader.GetValue(index);
            switch (value)
            {
                case Guid guid:
                    return guid;
                case byte[] bytes:
                    return new Guid(bytes);
                default:
                    return new Guid(Convert.ToString(value));
            }
        }

        public static int ReadInt(this IDataReader reader, int index, int defaultValue)
        {
            return reader.IsDBNull(index) ? defaultValue : Convert.ToInt32(reader.GetValue(index));
        }

        public static DateTime? ReadNullableDateTime(this IDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return null;
            }

            var value = reader.GetValue(index);
            return value is DateTime dateTime ? dateTime : Convert.ToDateTime(value);
        }

        public static string ReadString(this IDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index));
        }

        /// <summary>
        /// The ordinal of the named column, or -1 when the reader has no such column.
        /// </summary>
        public static int TryGetOrdinal(this IDataReader reader, string name)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
