/*
 * Small reflection and array helpers: the parameter types of a method, the default value of a
 * type, and copying slices or joining arrays and single values into new arrays.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Daldevel.Rpc.Utils
{
	internal static class Extensions
	{
		const BindingFlags INSTANCE_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		const BindingFlags STATSIC_BINDING_FLAGS = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static Type[] GetParameterTypes(this MethodInfo methodInfo)
		{
			return methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
		}

		public static object GetDefault(this Type type)
		{
			// Value types get their zero value from Activator, e.g. 0 for int; reference types and
			// void give null.
			if (type != typeof(void) && type.GetTypeInfo().IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
		}

		public static T[] SubArray<T>(this T[] array, int start, int length)
		{
			T[] result = new T[length];
			// Array.Copy throws if start and length run past the end of the source.
			Array.Copy(array, start, result, 0, length);
			return result;
		}

		public static T[] SubArray<T>(this T[] array, int start)
		{
			return SubArray(array, start, array.Length - start);
		}

		public static T[] Join<T>(this T[] array, T[] other)
		{
			T[] result = new T[array.Length + other.Length];
			Array.Copy(array, result, array.Length);
			Array.Copy(other, 0, result, array.Length, other.Length);
			return result;
		}

		/// <summary>
		/// For example, 1.Join(new[] {2, 3}) gives {1, 2, 3}; every overload returns a new array
		/// and leaves its inputs unchanged.
		/// </summary>
		public static T[] Join<T>(this T value, T[] other)
		{
			return new T[] { value }.Join(other);
		}

		public static T[] Join<T>(this T[] value, T other)
		{
			return value.Join(new T[] { other });
		}

		public static T[] Join<T>(this T value, T other)
		{
			return new T[] { value, other };
		}
	}
}
