using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    /// <summary>
    /// The most recently used strings, newest first, at most Capacity of them and each once.
    /// </summary>
    public class MRUStrings
    {
        private readonly List<string> values = new List<string>();

        public MRUStrings(int capacity)
        {
            Capacity = capacity;
        }

        public int Capacity { get; }

        /// <summary>
        /// The most recent value, or null when there is none.
        /// </summary>
        public string First => values.FirstOrDefault();

        /// <summary>
        /// The values newest first; setting it replaces them (empty values are dropped, the list is
        /// cut to Capacity).
        /// </summary>
        public string[] ValuesArray
        {
            get
            {
                return values.ToArray();
            }
            set
            {
                values.Clear();
                foreach (var item in value ?? new string[0])
                {
                    if (!string.IsNullOrEmpty(item) && !values.Contains(item) && values.Count < Capacity)
                    {
                        values.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the value first, removing an earlier occurrence and the oldest value beyond
        /// Capacity. An empty value is ignored.
        /// </summary>
        public void Add(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            values.Remove(value);
            values.Insert(0, value);
            if (values.Count > Capacity)
            {
                values.RemoveRange(Capacity, values.Count - Capacity);
            }
        }
    }
}
