using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// One row of a Core.DataTable: its values in column order, read by column index or name.
    /// </summary>
    public class DataRow
    {
        private readonly DataTable table;

        public DataRow(DataTable table, object[] itemArray)
        {
            this.table = table;
            this.ItemArray = itemArray;
        }

        public object[] ItemArray { get; }

        /// <summary>
        /// The values in column order, as the rows of a list store take them.
        /// </summary>
        public IEnumerable<object> Values => this.ItemArray;

        public object this[int columnIndex]
        {
            get { return this.ItemArray[columnIndex]; }
            set { this.ItemArray[columnIndex] = value; }
        }

        /// <summary>
        /// An unknown column name throws, as System.Data does.
        /// </summary>
        public object this[string columnName]
        {
            get { return this.ItemArray[this.IndexOf(columnName)]; }
            set { this.ItemArray[this.IndexOf(columnName)] = value; }
        }

        public bool ContainsValue(object value)
        {
            return Array.IndexOf(this.ItemArray, value) >= 0;
        }

        /// <summary>
        /// False, with a null value, when the table has no such column.
        /// </summary>
        public bool TryGetValue(string columnName, out object value)
        {
            var index = this.table.Columns.IndexOf(columnName);
            if (index < 0 || index >= this.ItemArray.Length)
            {
                value = null;
                return false;
            }

            value = this.ItemArray[index];
            return true;
        }

        private int IndexOf(string columnName)
        {
            var index = this.table.Columns.IndexOf(columnName);
            if (index < 0)
            {
                throw new ArgumentException(columnName);
            }
            return index;
        }
    }
}
