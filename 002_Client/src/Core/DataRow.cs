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

        private int IndexOf(string columnName)
        {
            var index = this.table.Columns.IndexOf(columnName);
            if (index < 0)
            {
                throw new System.ArgumentException(columnName);
            }
            return index;
        }
    }
}
