using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    /// <summary>
    /// Helpers for arrays and other collections. The arrays are treated as values: adding or
    /// removing gives a new array.
    /// </summary>
    public static class ArrayUtils
    {
        public static string[] Empty => new string[0];

        public static T[] AddAtBeginingToArray<T>(T[] array, T item)
        {
            return new[] { item }.Concat(array ?? new T[0]).ToArray();
        }

        public static T[] AddRangeToArray<T>(T[] array, T[] items)
        {
            return (array ?? new T[0]).Concat(items ?? new T[0]).ToArray();
        }

        public static T[] AddToArray<T>(T[] array, T item)
        {
            return (array ?? new T[0]).Concat(new[] { item }).ToArray();
        }

        /// <summary>
        /// The item added at the end, unless the array holds it already.
        /// </summary>
        public static T[] AddToArrayDistinct<T>(this T[] array, T item)
        {
            return array != null && array.Contains(item) ? array : AddToArray(array, item);
        }

        public static T[] Concat<T>(T[] first, T[] second)
        {
            return AddRangeToArray(first, second);
        }

        public static bool Exists<T>(T[] array, T item)
        {
            return array != null && array.Contains(item);
        }

        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> values, Action<T> action)
        {
            if (values == null)
            {
                return values;
            }

            var list = values.ToList();
            foreach (var value in list)
            {
                action(value);
            }

            return list;
        }

        /// <summary>
        /// True for an empty collection; a null one is empty too.
        /// </summary>
        public static bool IsEmpty(this IEnumerable values)
        {
            return values == null || !values.GetEnumerator().MoveNext();
        }

        public static bool IsNullOrEmpty(this IEnumerable values)
        {
            return values.IsEmpty();
        }

        /// <summary>
        /// The items of both arrays, each once.
        /// </summary>
        public static T[] Merge<T>(T[] first, T[] second)
        {
            return (first ?? new T[0]).Union(second ?? new T[0]).ToArray();
        }

        /// <summary>
        /// Removes the items that match; gives how many were removed.
        /// </summary>
        public static int Remove<T>(this List<T> list, Predicate<T> match)
        {
            return list.RemoveAll(match);
        }

        public static T[] Remove<T>(this T[] array, T item)
        {
            return array?.Where(i => !Equals(i, item)).ToArray();
        }

        public static string[] SortStringArray(string[] array)
        {
            return array?.OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }
    }
}
