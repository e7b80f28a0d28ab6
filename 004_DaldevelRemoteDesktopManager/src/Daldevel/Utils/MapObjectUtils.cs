using System.Linq;
using System.Reflection;

namespace Daldevel.Utils
{
    /// <summary>
    /// Copies one object's values onto another of the same type.
    /// </summary>
    public static class MapObjectUtils
    {
        /// <summary>
        /// Every public instance property that can be read and written gets the source's value.
        /// </summary>
        public static void Map<T>(T source, T target)
        {
            if (source == null || target == null)
            {
                return;
            }

            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(target, property.GetValue(source));
            }
        }
    }
}
