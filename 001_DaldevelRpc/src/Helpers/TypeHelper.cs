/*
 * Creates a T through a public parameterless constructor found by reflection. When T has no such
 * constructor, TryCreateInstance returns false and leaves result at default(T).
 */
using System.Reflection;

namespace Daldevel.Rpc.Helpers
{
    static class TypeHelper
    {
        public static bool TryCreateInstance<T>(out T result)
        {
            result = default(T);

            var ctor = GetDefaultConstructor<T>();

            if (ctor == null)
            {
                return false;
            }

            result = (T)ctor.Invoke(new object[] { });

            return true;
        }

        static ConstructorInfo GetDefaultConstructor<T>()
        {
            return typeof(T).GetConstructor(new System.Type[] { });
        }
    }
}
