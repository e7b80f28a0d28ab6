namespace Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The columns of a Core.DataTable: names (matched ignoring case, as System.Data does) and types.
    /// </summary>
    public class DataColumnCollection
    {
        private readonly List<string> names = new List<string>();
        private readonly List<Type> types = new List<Type>();

        public int Count => this.names.Count;

        public string this[int index] => this.names[index];

        /// <summary>
        /// Adds a column; without a type, the column holds strings.
        /// </summary>
        public void Add(string name, Type type = null)
        {
            if (this.Contains(name))
            {
                throw new ArgumentException("Column '" + name + "' already belongs to this DataTable.");
            }

            this.names.Add(name);
            this.types.Add(type ?? typeof(string));
        }

        public bool Contains(string name) => this.IndexOf(name) >= 0;

        /// <summary>
        /// The index of the named column, or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            return this.names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        public Type GetColumnType(int index) => this.types[index];
    }
}
