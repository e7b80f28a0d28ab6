using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Turns the rows the log and history queries return into entities: each column is written to
    /// the entity property of the same name (case ignored), converted to the property's type. A
    /// null table gives an empty array; columns without a property and null values are skipped.
    /// </summary>
    public static class LogConverterHelper
    {
        public static AccessRequestEntity[] ToAccessRequestEntities(DataTable dataTable)
        {
            return ToEntities<AccessRequestEntity>(dataTable);
        }

        public static AttachmentHistoryEntity[] ToAttachmentHistoryEntities(DataTable dataTable)
        {
            return ToEntities<AttachmentHistoryEntity>(dataTable);
        }

        public static ConnectionHistoryEntity[] ToConnectionHistoryEntities(DataTable dataTable)
        {
            return ToEntities<ConnectionHistoryEntity>(dataTable);
        }

        public static ConnectionLastUsageEntity[] ToConnectionLastUsageEntities(DataTable dataTable)
        {
            return ToEntities<ConnectionLastUsageEntity>(dataTable);
        }

        public static ConnectionLogEntity[] ToConnectionLogEntities(DataTable dataTable)
        {
            return ToEntities<ConnectionLogEntity>(dataTable);
        }

        private static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }

            if (target == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            }

            if (target.IsEnum)
            {
                return value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value));
            }

            var converter = TypeDescriptor.GetConverter(target);
            if (value is string s && converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(s);
            }

            return Convert.ChangeType(value, target);
        }

        private static T[] ToEntities<T>(DataTable dataTable) where T : new()
        {
            if (dataTable == null)
            {
                return new T[0];
            }

            var properties = typeof(T).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            var mapping = dataTable.Columns.Cast<DataColumn>()
                .Select(c => new { Column = c, Property = properties.FirstOrDefault(p => string.Equals(p.Name, c.ColumnName, StringComparison.OrdinalIgnoreCase)) })
                .Where(m => m.Property != null)
                .ToArray();

            return dataTable.Rows.Cast<DataRow>().Select(row =>
            {
                var entity = new T();
                foreach (var map in mapping)
                {
                    var value = row[map.Column];
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }

                    map.Property.SetValue(entity, ConvertValue(value, map.Property.PropertyType));
                }

                return entity;
            }).ToArray();
        }
    }
}
