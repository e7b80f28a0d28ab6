/*
 * Holds the field values of one record. The array is either allocated from a column count or
 * supplied by the loader.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CsvRow
    {
        readonly int columnCount;
        readonly string[] values;

        public CsvRow(int columnCount)
        {
            this.columnCount = columnCount;
            this.values = new string[columnCount];
        }

        internal CsvRow(string[] values)
        {
            this.values = values;
        }

        /// <summary>
        /// A row built from a null array returns a new empty array on each read, because
        /// columnCount stays 0 for that constructor, so writes to that array are lost.
        /// </summary>
        public string[] Values
        {
            get
            {
                if (values == null)
                {
                    return new string[columnCount];
                }

                return values;
            }
        }

        /// <summary>
        /// An index at or past the end of the array is ignored instead of throwing.
        /// </summary>
        public void SetValue(int idx, string value)
        {
            if (values == null || idx >= values.Length)
                return;

            values[idx] = value;
        }
    }
}
