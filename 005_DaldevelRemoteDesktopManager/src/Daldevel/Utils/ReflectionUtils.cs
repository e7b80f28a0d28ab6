using System;
using System.Reflection;

namespace Daldevel.Utils
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// The name of the method a delegate calls; for a lambda, the name of the method it was
        /// written in, taken from the compiler's generated name (e.g. "&lt;GetData&gt;b__0" gives
        /// "GetData").
        /// </summary>
        public static string ExtractDelegateMethodName(Delegate action)
        {
            var name = action?.Method?.Name;
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            var start = name.IndexOf('<');
            var end = name.IndexOf('>');
            return start >= 0 && end > start + 1 ? name.Substring(start + 1, end - start - 1) : name;
        }

        /// <summary>
        /// The public instance property of that name; null when there is none.
        /// </summary>
        public static PropertyInfo GetPropertyPropertyInfo(object source, string propertyName)
        {
            if (source == null || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            return source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// The value of the named property. A missing property gives null, or throws
        /// ArgumentException when ignoreMissing is false. With createIfNull, a null value of a
        /// writable property whose type has a public parameterless constructor is replaced by a
        /// new instance first (a settings container about to be written to).
        /// </summary>
        public static object GetPropertyValue(object source, string propertyName, bool ignoreMissing = true, bool createIfNull = false)
        {
            var property = GetPropertyPropertyInfo(source, propertyName);
            if (property == null)
            {
                if (ignoreMissing)
                {
                    return null;
                }

                throw new ArgumentException($"Property '{propertyName}' not found.", nameof(propertyName));
            }

            var value = property.GetValue(source);
            if (value == null && createIfNull && property.CanWrite && !property.PropertyType.IsAbstract && property.PropertyType.GetConstructor(Type.EmptyTypes) != null)
            {
                value = Activator.CreateInstance(property.PropertyType);
                property.SetValue(source, value);
            }

            return value;
        }

        /// <summary>
        /// Sets the named property; false when there is no such writable property, or throws
        /// ArgumentException then when ignoreMissing is false.
        /// </summary>
        public static bool SetPropertyValue(object source, string propertyName, object value, bool ignoreMissing = true)
        {
            var property = GetPropertyPropertyInfo(source, propertyName);
            if (property == null || !property.CanWrite)
            {
                if (!ignoreMissing)
                {
                    throw new ArgumentException($"Property '{propertyName}' not found.", nameof(propertyName));
                }

                return false;
            }

            property.SetValue(source, value);
            return true;
        }
    }
}
