using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    /// <summary>
    /// A secret field of an entry: the settings object that holds it and the property, marked with
    /// SensitivePropertyAttribute, through which it is read and written.
    /// </summary>
    public class SensitivePropertyDefinition
    {
        private SensitivePropertyDefinition(object owner, PropertyInfo property, SensitivePropertyType type)
        {
            Owner = owner;
            Property = property;
            Type = type;
        }

        public object Owner { get; private set; }

        public PropertyInfo Property { get; private set; }

        public SensitivePropertyType Type { get; private set; }

        /// <summary>
        /// The secret fields of that kind on the entry and on the settings objects it holds (its sub
        /// entries and linked entries are not searched).
        /// </summary>
        public static IEnumerable<SensitivePropertyDefinition> Find(Connection connection, SensitivePropertyType type)
        {
            var found = new List<SensitivePropertyDefinition>();
            Collect(connection, type, found, new HashSet<object>());
            return found;
        }

        public string GetValue()
        {
            return Property.GetValue(Owner, null) as string;
        }

        public void SetValue(string value)
        {
            Property.SetValue(Owner, value, null);
        }

        private static void Collect(object owner, SensitivePropertyType type, List<SensitivePropertyDefinition> found, HashSet<object> visited)
        {
            if (owner == null || !visited.Add(owner))
            {
                return;
            }

            foreach (var property in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                var attribute = (SensitivePropertyAttribute)Attribute.GetCustomAttribute(property, typeof(SensitivePropertyAttribute));
                if (attribute != null)
                {
                    if (attribute.Type == type && property.PropertyType == typeof(string) && property.CanWrite)
                    {
                        found.Add(new SensitivePropertyDefinition(owner, property, type));
                    }
                }
                else if (IsSettings(property.PropertyType) && property.CanRead)
                {
                    Collect(property.GetValue(owner, null), type, found, visited);
                }
            }
        }

        private static bool IsSettings(Type type)
        {
            return type.IsClass && type != typeof(string) && type != typeof(Connection) && type.Assembly == typeof(Connection).Assembly && (type.Namespace ?? string.Empty).StartsWith("Daldevel.RemoteDesktopManager", StringComparison.Ordinal) && type.GetConstructor(System.Type.EmptyTypes) != null;
        }
    }
}
