/*
 * Stores and reads connection handbook pages and their history rows in a relational database, with
 * every query going through the parent DatabaseConnectionDataSource. Each write builds a parameter
 * array with DataSource.CreateParameter and runs one SQL statement through ExecuteNonQuery. Each
 * read runs a SELECT through GetData and turns every returned DataRow into an object with
 * LoadHandbookPage or LoadHandbookPageHistory. Table names are built by prepending
 * DataSource.SQLTablePrefix to ConnectionHandbook or ConnectionHandbookHistory. A null argument
 * makes writes do nothing and reads return null.
 */
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Database-backed handbook store; it keeps no state of its own, so each call is one
    /// independent statement against the parent's database.
    /// </summary>
    public class DatabaseHandbookSubDataSource : HandbookSubDataSource
    {
        /// <summary>
        /// Both flags are fixed at true; text search is served by GetHandbookPagesWithDataFilter.
        /// </summary>
        public override bool IsSupported => true;
        public override bool SearchSupported => true;

        /// <summary>
        /// The cast uses "as", so with any other kind of Parent this is null and every method below
        /// fails with a NullReferenceException on its first DataSource call.
        /// </summary>
        protected DatabaseConnectionDataSource DataSource => Parent as DatabaseConnectionDataSource;
        public override void CreateHandbookPage(Connections.ConnectionHandbookPage handbook)
        {
            if (handbook == null) return;
            
            // The SQL below uses positional "?" placeholders, so the order of this array must
            // match the column list exactly; the names given here do not bind them.
            var parameters = new[]
                {
                    DataSource.CreateParameter("@ID", handbook.ID),
                    DataSource.CreateParameter("@ConnectionID", handbook.ConnectionID),
                    DataSource.CreateParameter("@Name", handbook.Name),
                    DataSource.CreateParameter("@Data", handbook.Data),
                    DataSource.CreateParameter("@SortPriority", handbook.SortPriority),
                    DataSource.CreateParameter("@IsDefault", handbook.Default),
                    DataSource.CreateParameter("@CreationDate", handbook.CreationDate),
                    DataSource.CreateParameter("@CreationUsername", handbook.CreationUsername),
                    DataSource.CreateParameter("@CreationLoggedUserName", handbook.CreationLoggedUsername),
                    DataSource.CreateParameter("@ModifiedDate", handbook.ModifiedDate),
                    DataSource.CreateParameter("@ModifiedUsername", handbook.ModifiedUsername),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", handbook.ModifiedLoggedUsername)
                };

                // A new row needs every column, including the creation audit fields; the ID is
                // taken from the page as is, so the caller supplies it.
                DataSource.ExecuteNonQuery(string.Format("INSERT INTO {0}ConnectionHandbook "
                                                        + "(ID, ConnectionID, Name, Data, SortPriority, IsDefault, " 
                                                        + " CreationDate, CreationUsername, CreationLoggedUserName, " 
                                                        + "ModifiedDate, ModifiedUsername, ModifiedLoggedUserName) " 
                                                        + "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Removes one page by ID from ConnectionHandbook only; its rows in
        /// ConnectionHandbookHistory are untouched and are removed one at a time through
        /// DeleteHandbookPageHistory.
        /// </summary>
        public override void DeleteHandbookPage(Connections.ConnectionHandbookPage handbook)
        {
            if (handbook == null) return;
            var parameters = new[]
                {
                    DataSource.CreateParameter("@ID", handbook.ID),
                };

                DataSource.ExecuteNonQuery(string.Format("DELETE FROM {0}ConnectionHandbook " +
                                                        "WHERE ID = ?", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Removes a single history entry by its own ID; the page it belongs to is not affected.
        /// </summary>
        public override void DeleteHandbookPageHistory(Connections.ConnectionHandbookPageHistory handbookPageHistory)
        {
            if (handbookPageHistory == null) return;
            var parameters = new[]
                {
                    DataSource.CreateParameter("@ID", handbookPageHistory.ID),
                };

                DataSource.ExecuteNonQuery(string.Format("DELETE FROM {0}ConnectionHandbookHistory " +
                                                        "WHERE ID = ?", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Returns every page of one connection; null connection or a null table from GetData gives
        /// null, while a connection with no pages gives an empty array.
        /// </summary>
        public override Connections.ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            if (connection == null) return null;

                // The connection ID goes through GetGuidValue before binding, whereas
                // CreateHandbookPage binds the page's ConnectionID string directly.
                var parameters = new[]
                                    {
                    DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID))
                                    };

                var dt = DataSource.GetData(string.Format( "SELECT * FROM {0}ConnectionHandbook " +
                                                    "WHERE ConnectionID = ?;", DataSource.SQLTablePrefix), parameters);

                if (dt == null) return null;

                var results = new List<Connections.ConnectionHandbookPage>();

                // Rows are loaded in the order the database returns them; the query has no ORDER
                // BY, so no SortPriority ordering is applied here.
                foreach (DataRow dataRow in dt.Rows)
                {
                    results.Add(LoadHandbookPage(dataRow));
                }

                return results.ToArray();
        }

        /// <summary>
        /// Same flow as GetHandbookPages, but reads ConnectionHandbookHistory and maps rows with
        /// LoadHandbookPageHistory.
        /// </summary>
        public override ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            if (connection == null) return null;

                var parameters = new[]
                                    {
                    DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID))
                                    };

                var dt = DataSource.GetData(string.Format("SELECT * FROM {0}ConnectionHandbookHistory " +
                                                    "WHERE ConnectionID = ?", DataSource.SQLTablePrefix), parameters);

                if (dt == null) return null;

                var results = new List<Connections.ConnectionHandbookPageHistory>();

                foreach (DataRow dataRow in dt.Rows)
                {
                    results.Add(LoadHandbookPageHistory(dataRow));
                }

                return results.ToArray();
        }

        /// <summary>
        /// Text search across all connections; null or empty filter returns null rather than every
        /// page.
        /// </summary>
        public override Connections.ConnectionHandbookPage[] GetHandbookPagesWithDataFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter)) return null;
            // Wrapping in % turns the text into a contains-match for LIKE, e.g. "vpn" becomes
            // "%vpn%" and matches "Old VPN setup" only if the database compares
            // case-insensitively.
            filter = "%" + filter + "%";

            var parameters = new[]
                                 {
                                     DataSource.CreateParameter("@Filter", filter)
                                 };

            // One parameter object is supplied, and the query refers to @Filter for both the Data
            // and the Name test, so a page matches if either column contains the text.
            var dt = DataSource.GetData(string.Format("SELECT * FROM {0}ConnectionHandbook " +
                                                        "WHERE Data LIKE @Filter OR Name LIKE @Filter", DataSource.SQLTablePrefix), parameters);

            if (dt == null) return null;

            var results = new List<Connections.ConnectionHandbookPage>();

            foreach (DataRow dataRow in dt.Rows)
            {
                results.Add(LoadHandbookPage(dataRow));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Rewrites the editable columns of an existing row; the creation fields are not in the SET
        /// list, so the original creation date and users stay as stored.
        /// </summary>
        public override void UpdateHandbookPage(Connections.ConnectionHandbookPage handbookPage)
        {
            if (handbookPage == null) return;

                // The order again follows the placeholders: the eight SET values first, then @ID
                // last because the WHERE clause comes after them.
                var parameters = new[]
                                    {
                        DataSource.CreateParameter("@ConnectionID", handbookPage.ConnectionID),
                        DataSource.CreateParameter("@Name", handbookPage.Name),
                        DataSource.CreateParameter("@Data", handbookPage.Data),

                        DataSource.CreateParameter("@SortPriority", handbookPage.SortPriority),
                        DataSource.CreateParameter("@IsDefault", handbookPage.Default),

                        DataSource.CreateParameter("@ModifiedDate", handbookPage.ModifiedDate),
                        DataSource.CreateParameter("@ModifiedUsername", handbookPage.ModifiedUsername),
                        DataSource.CreateParameter("@ModifiedLoggedUserName", handbookPage.ModifiedLoggedUsername),
                                        DataSource.CreateParameter("@ID", handbookPage.ID)
                                    };

                // An ID that matches no row updates nothing, and no error is raised by this method
                // for it.
                DataSource.ExecuteNonQuery(string.Format("UPDATE {0}ConnectionHandbook " +
                                                            "SET ConnectionID = ?, Name = ?, Data = ?, SortPriority = ?, IsDefault = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? " +
                                                            "WHERE ID = ?", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Builds a page from one row; each column is copied only when it holds a value, so null,
        /// DBNull or empty columns leave the new object's defaults in place.
        /// </summary>
        private static Connections.ConnectionHandbookPage LoadHandbookPage(DataRow dataRow)
        {
            var handbook = new Connections.ConnectionHandbookPage();

            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ID"]))
                handbook.ID = dataRow["ID"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ConnectionID"]))
                handbook.ConnectionID = dataRow["ConnectionID"].ToString();

            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["Name"]))
                handbook.Name = dataRow["Name"].ToString();

            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["Data"]))
                handbook.Data = dataRow["Data"].ToString();

            // A direct unboxing cast, so the column must come back boxed as an int; a long, short
            // or decimal value throws InvalidCastException.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["SortPriority"]))
                handbook.SortPriority = (int)dataRow["SortPriority"]; 

            // Convert.ToBoolean accepts a bool, a number (non-zero is true) or the strings
            // "True"/"False"; other strings throw FormatException.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["IsDefault"]))
                handbook.Default = Convert.ToBoolean(dataRow["IsDefault"]);

            // The date is round-tripped through ToString and DateTime.Parse, both using the
            // current culture, so a DateTime column parses back, while a text column in another
            // culture's format can throw.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["CreationDate"]))
                handbook.CreationDate = DateTime.Parse(dataRow["CreationDate"].ToString());
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["CreationUsername"]))
                handbook.CreationUsername = dataRow["CreationUsername"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["CreationLoggedUserName"]))
                handbook.CreationLoggedUsername = dataRow["CreationLoggedUserName"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedDate"]))
                handbook.ModifiedDate = DateTime.Parse(dataRow["ModifiedDate"].ToString());
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedUsername"]))
                handbook.ModifiedUsername = dataRow["ModifiedUsername"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedLoggedUserName"]))
                handbook.ModifiedLoggedUsername = dataRow["ModifiedLoggedUserName"].ToString();

            return handbook;
        }

        /// <summary>
        /// Builds a history entry the same way; history rows carry only the modification audit
        /// fields, so no creation fields are read.
        /// </summary>
        private static Connections.ConnectionHandbookPageHistory LoadHandbookPageHistory(DataRow dataRow)
        {
            var handbookHistory = new Connections.ConnectionHandbookPageHistory();

            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ID"]))
                handbookHistory.ID = dataRow["ID"].ToString();

            // HistoryType is kept as the raw column text; no conversion or check is made here.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["HistoryType"]))
                handbookHistory.HistoryType = dataRow["HistoryType"].ToString();

            // The column is named ConnectionHandbookID but fills ConnectionHandbookPageID, linking
            // the entry to its page's ID.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ConnectionHandbookID"]))
                handbookHistory.ConnectionHandbookPageID = dataRow["ConnectionHandbookID"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ConnectionID"]))
                handbookHistory.ConnectionID = dataRow["ConnectionID"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["Name"]))
                handbookHistory.Name = dataRow["Name"].ToString();

            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["Data"]))
                handbookHistory.Data = dataRow["Data"].ToString();

            // Same current-culture parse as in LoadHandbookPage, with the same failure on text in
            // an unexpected format.
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedDate"]))
                handbookHistory.ModifiedDate = DateTime.Parse(dataRow["ModifiedDate"].ToString());
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedUsername"]))
                handbookHistory.ModifiedUsername = dataRow["ModifiedUsername"].ToString();
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["ModifiedLoggedUserName"]))
                handbookHistory.ModifiedLoggedUsername = dataRow["ModifiedLoggedUserName"].ToString();

            return handbookHistory;
        }
    }
}
