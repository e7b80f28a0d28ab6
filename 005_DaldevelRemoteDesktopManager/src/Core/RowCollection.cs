namespace Core
{
    using System.Collections.Generic;

    /// <summary>
    /// The rows of a Core.DataTable, in insertion order.
    /// </summary>
    public class RowCollection : List<DataRow>
    {
        private readonly DataTable table;

        public RowCollection(DataTable table)
        {
            this.table = table;
        }

        /// <summary>
        /// Adds a row made of the given values (in column order) and returns it.
        /// </summary>
        public DataRow Add(params object[] values)
        {
            var row = new DataRow(this.table, values ?? new object[0]);
            base.Add(row);
            return row;
        }
    }
}
