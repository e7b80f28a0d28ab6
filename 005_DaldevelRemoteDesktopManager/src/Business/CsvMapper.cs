/*
 * Builds one new T per Csv row by applying every CsvMapping to that row's values. A null Csv or
 * one with no rows gives an empty array.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CsvMapper
	{
		public static T[] Build<T>(Csv csv, CsvMapping[] mappings) where T : new()
		{
			if (csv == null || csv.Rows.Length == 0)
				return new T[0];

			var retObjects = new List<T>();

			foreach(var row in csv.Rows)
			{
				var t = new T();
				ApplyMapping(t, mappings, row.Values);
				retObjects.Add(t);
			}

			return retObjects.ToArray();
		}

		static void ApplyMapping<T>(T obj, IEnumerable<CsvMapping> mappings, string[] values)
		{
			foreach (var mapping in mappings)
			{
				// A mapping whose column lies past the end of a short row is skipped, so that
				// property keeps the value new T() gave it.
				if (values.Length > mapping.ValueIndex)
				{
					mapping.Apply(obj, values[mapping.ValueIndex]);
				}
			}
		}
	}
}
