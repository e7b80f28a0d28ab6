namespace Core
{
    using sys = System;

    /// <summary>
    /// Use to help code compatibility;
    /// </summary>
    public class DataTable
    {
        public DataTable()
        {
            this.Columns = new DataColumnCollection();
            this.Rows = new RowCollection(this);
        }

        /// <summary>
        /// The table name is accepted but not stored.
        /// </summary>
        public DataTable(string tableName) : this()
        {
        }

        public DataColumnCollection Columns { get; private set; }

        /// <summary>
        /// Used to code compatibility
        /// </summary>
        public sys.Data.DataTable OriginalDataTable { get; set; }

        public RowCollection Rows { get; private set; }

        /// <summary>
        /// Does nothing. It exists only so that callers compile.
        /// </summary>
        public void AcceptChanges()
        {
        }
    }
}
