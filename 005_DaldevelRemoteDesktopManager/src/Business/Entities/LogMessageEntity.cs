using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A message of the server log (the LogMessage table).
    /// </summary>
    public class LogMessageEntity
    {
        public int Category { get; set; }

        public Guid? ContextID { get; set; }

        public DateTime CreationDate { get; set; }

        public string Message { get; set; }

        public LogMessageType MessageType { get; set; }

        public string ServerName { get; set; }

        public string Title { get; set; }

        public string UserID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Reads the columns the row has; the others keep their defaults.
        /// </summary>
        public void FromDataRow(DataRow row)
        {
            if (row == null)
            {
                return;
            }

            Message = GetString(row, "Message");
            UserName = GetString(row, "UserName");
            Title = GetString(row, "Title");
            ServerName = GetString(row, "ServerName");
            UserID = GetString(row, "UserID");
            if (HasValue(row, "Category")) Category = Convert.ToInt32(row["Category"]);
            if (HasValue(row, "MessageType")) MessageType = (LogMessageType)Convert.ToInt32(row["MessageType"]);
            if (HasValue(row, "ContextID")) ContextID = new Guid(row["ContextID"].ToString());
            if (HasValue(row, "CreationDate")) CreationDate = Convert.ToDateTime(row["CreationDate"]);
        }

        private static string GetString(DataRow row, string column)
        {
            return HasValue(row, column) ? row[column].ToString() : null;
        }

        private static bool HasValue(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value;
        }
    }
}
