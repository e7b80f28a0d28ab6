using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    /// <summary>
    /// Small extension helpers over single values and sequences.
    /// </summary>
    public static class ExtensionUtils
    {
        /// <summary>
        /// Folds the items from the first one on, so no leading separator is added; an empty
        /// sequence gives the seed. ("a", "b") with (p, n) => p + ";" + n gives "a;b".
        /// </summary>
        public static string Aggregate(this IEnumerable<string> source, Func<string, string, string> func, string seed)
        {
            var items = source.ToArray();
            return items.Length == 0 ? seed : items.Aggregate(func);
        }

        /// <summary>
        /// Sets the value of the key, adding the key when it is not there yet.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        public static T[] ToSingleArray<T>(this T item)
        {
            return new[] { item };
        }

        /// <summary>
        /// Runs the action on the value and returns the same value, to chain a change in an expression.
        /// </summary>
        public static T With<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
