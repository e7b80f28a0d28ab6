/*
 * Keeps the application's own log messages in a local SQLite database file and lets callers add,
 * query, report and delete them. Every public operation except the report first runs
 * EnsureInitialized, which creates the file and the LogMessage table when the file is missing.
 * SelectLog caches its latest result in a shared DataTable, and LogsCount and CreateReportText
 * read that cache instead of querying again. Filters are turned into parameterized WHERE clauses,
 * with GetTypeParameters shared by the select and delete paths.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources.Filters;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LocalLogManager
    {
        private const string LOCALLOG_TABLE_NAME = "LogMessage";
        /// <summary>
        /// Last result of SelectLog; stays null until the first select, and no delete method
        /// refreshes it.
        /// </summary>
        private static DataTable dataTableQuery;
        /// <summary>
        /// Set for the duration of InsertLog so that a call made while another insert is running
        /// returns without writing.
        /// </summary>
        private static bool insertingLog;

        /// <summary>
        /// Counts rows of the last SelectLog result, not of the table itself; gives 0 before any
        /// select.
        /// </summary>
        public static int LogsCount
        {
            get
            {
                if (dataTableQuery != null)
                {
                    return dataTableQuery.Rows.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Appended to the application version in the Version column, for example "&lt;version&gt;
        /// - 64-bit".
        /// </summary>
        public static string RunningArchitectureBit => SystemUtils.RunningInX86 ? "32-bit" : "64-bit";
        private static string ConnectionString => SQLiteHelper.GetConnectionString(FileService.DbLogFileName, null);

        /// <summary>
        /// Builds one line per cached row, shaped like "[&lt;date&gt; - &lt;Version&gt;]
        /// &lt;category text&gt;: &lt;message&gt;", with the date formatted by FormatManager;
        /// returns an empty list when nothing has been selected.
        /// </summary>
        public static List<string> CreateReportText()
        {
            List<string> reportText = new List<string>();
            if (dataTableQuery != null && dataTableQuery.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTableQuery.Rows)
                {
                    DateTime d = (DateTime)dataRow["CreationDate"];
                    // Category is stored as an integer, so it is turned back into localized enum
                    // text here.
                    string txt = $"{"[" + d.ToString(FormatManager.GetDateTimeFormat(false, true))} - {dataRow["Version"]}] {GetEnumTypeText(Convert.ToInt32(dataRow["Category"]))}: {dataRow["Message"]}";
                    reportText.Add(txt.Trim());
                }
            }

            return reportText;
        }

        public static void DeleteAllLogs()
        {
            EnsureInitialized();
            SQLiteHelper.ClearTable(ConnectionString, LOCALLOG_TABLE_NAME);
        }

        /// <summary>
        /// Deletes only rows matching the filter; when no condition is produced, nothing is
        /// deleted, unlike DeleteAllLogs.
        /// </summary>
        public static void DeleteLogs(LocalLogFilter filter, DateRangeSelectionType timeSelect)
        {
            EnsureInitialized();
            List<string> conditions = new List<string>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            if (filter.Type.Count > 0)
            {
                // Adds a parenthesized OR group and appends its @CategoryN parameters to the same
                // list.
                conditions.Add(GetTypeParameters(filter, parameters));
            }
            if (filter.StartDate != null)
            {
                switch (timeSelect)
                {
                    // Comparing against the start of StartDate keeps every row from that day
                    // itself; rows strictly earlier are removed.
                    case DateRangeSelectionType.Before:
                        conditions.Add("CreationDate < @StartDate");
                        parameters.Add(new SqliteParameter("@StartDate", DateUtils.GetStartOfDay(filter.StartDate.Value)));
                        break;
                    case DateRangeSelectionType.Between:
                        // Between without an EndDate adds no date condition at all.
                        if (filter.EndDate != null)
                        {
                            conditions.Add("CreationDate BETWEEN @StartDate AND @EndDate");
                            parameters.Add(new SqliteParameter("@StartDate", DateUtils.GetStartOfDay(filter.StartDate.Value)));
                            parameters.Add(new SqliteParameter("@EndDate", DateUtils.GetEndOfDay(filter.EndDate.Value)));
                        }
                        break;
                    // Compared with the start of the day, so rows created on StartDate after
                    // midnight are included, not only later days.
                    case DateRangeSelectionType.After:
                        conditions.Add("CreationDate > @StartDate");
                        parameters.Add(new SqliteParameter("@StartDate", DateUtils.GetStartOfDay(filter.StartDate.Value)));
                        break;
                }
            }

            string whereText = StringUtils.Concat(conditions.ToArray(), " AND ");
            // Guards against a delete with an empty WHERE clause.
            if (whereText != string.Empty)
            {
                SQLiteHelper.Delete(ConnectionString, LOCALLOG_TABLE_NAME, whereText, parameters.ToArray());
            }
        }

        public static void DeleteSelectedLogs(List<string> listID)
        {
            EnsureInitialized();
            // Each entry is parsed with int.Parse, so a non-numeric ID throws FormatException
            // before any delete runs.
            List<int> listInt = listID.ConvertAll<int>(int.Parse);
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            List<string> parameterNames = new List<string>();
            int compteurSqLiteParameters = 0;
            foreach (int id in listInt)
            {
                string actId = "@ID" + id.ToString(CultureInfo.CurrentCulture);
                parameterNames.Add(actId);
                parameters.Add(new SqliteParameter(actId, id));
                compteurSqLiteParameters++;
                // After every 99 IDs a delete runs and the counter restarts; a final delete always
                // runs after the loop.
                if (compteurSqLiteParameters == 99)
                {
                    string whereText = $"ID IN ({StringUtils.Concat(listInt.ToArray(), ", ")})";
                    SQLiteHelper.Delete(ConnectionString, LOCALLOG_TABLE_NAME, whereText, parameters.ToArray());
                    compteurSqLiteParameters = 0;
                    parameterNames.Clear();
                }
            }

            string formatedText = $"ID IN ({StringUtils.Concat(listInt.ToArray(), ", ")})";
            SQLiteHelper.Delete(ConnectionString, LOCALLOG_TABLE_NAME, formatedText, parameters.ToArray());
        }

        public static string GetEnumTypeText(int type)
        {
            // The integer is cast to LocalLogType without checking that it names a defined value.
            LocalLogType logType = (LocalLogType)type;
            return LocalizationService.GetEnumText(logType);
        }

        public static void InsertLog(LocalLogType logType, string logMessage)
        {
            // Returns silently instead of waiting, so a message logged during an insert is
            // dropped.
            if (insertingLog)
            {
                return;
            }
            else
            {
                insertingLog = true;
            }

            try
            {
                // The empty-database check runs inside the try, so failures while creating the
                // file are also caught and sent to LogManager.
                EnsureInitialized();

                List<SqliteParameter> parameters = new List<SqliteParameter>();
                parameters.Add(new SqliteParameter("@Version", ApplicationService.Version + " - " + RunningArchitectureBit));
                parameters.Add(new SqliteParameter("@Category", (int)logType));
                parameters.Add(new SqliteParameter("@Message", logMessage));

                string commandText = "INSERT INTO LogMessage (Version, Category, Message) VALUES(@Version, @Category, @Message)";
                // ID and CreationDate are left to the table defaults (autoincrement and local
                // time).
                SQLiteHelper.ExecuteNonQuery(ConnectionString, commandText, parameters.ToArray(), false);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
            finally
            {
                // Cleared in finally so a failed insert does not block all later ones.
                insertingLog = false;
            }
        }

        /// <summary>
        /// Combines every set filter part with AND; a filter with nothing set returns the whole
        /// table.
        /// </summary>
        public static DataTable SelectLog(LocalLogFilter filter)
        {
            EnsureInitialized();
            List<string> conditions = new List<string>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            if (filter.Type.Count > 0)
            {
                conditions.Add(GetTypeParameters(filter, parameters));
            }
            if (!string.IsNullOrEmpty(filter.Message))
            {
                conditions.Add("Message LIKE @Message");
                // Wrapped in % on both sides, so the text matches anywhere in the message.
                parameters.Add(new SqliteParameter("@Message", "%" + filter.Message + "%"));
            }
            // Both dates are needed; a filter with only one of them applies no date condition.
            if (filter.StartDate != null && filter.EndDate != null)
            {
                conditions.Add("CreationDate BETWEEN @StartDate AND @EndDate");
                parameters.Add(new SqliteParameter("@StartDate", DateUtils.GetStartOfDay(filter.StartDate.Value)));
                parameters.Add(new SqliteParameter("@EndDate", DateUtils.GetEndOfDay(filter.EndDate.Value)));
            }
            if (!string.IsNullOrEmpty(filter.Version))
            {
                conditions.Add("Version = @Version");
                parameters.Add(new SqliteParameter("@Version", filter.Version));
            }

            string sqlQuery = GetLocalLogSelect(conditions);

            // Stored in the shared cache before returning, which is what LogsCount and
            // CreateReportText read.
            dataTableQuery = SQLiteHelper.GetDataTable(ConnectionString, sqlQuery, parameters.ToArray());
            return dataTableQuery;
        }

        /// <summary>
        /// Checks only that the file exists; an existing file is used as it is.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (!SQLiteHelper.DatabaseExists(FileService.DbLogFileName))
            {
                InitializeDb();
            }
        }

        private static string GetLocalLogSelect(List<string> conditions)
        {
            string query = "SELECT * FROM LogMessage";
            // With no conditions the plain SELECT is returned; otherwise, for example, two
            // conditions give "SELECT * FROM LogMessage WHERE c1 AND c2".
            if (conditions.Count >= 1)
            {
                query = query + " WHERE " + StringUtils.Concat(conditions.ToArray(), " AND ");
            }

            return query;
        }

        private static string GetTypeParameters(LocalLogFilter filter, List<SqliteParameter> listSqLiteParameters)
        {
            List<string> categoryConditions = new List<string>();

            for (int i = 0; i < filter.Type.Count; i++)
            {
                categoryConditions.Add("Category = @Category" + i.ToString(CultureInfo.CurrentCulture));
                listSqLiteParameters.Add(new SqliteParameter("@Category" + i.ToString(CultureInfo.CurrentCulture), filter.Type[i]));
            }

            // The parentheses keep the OR group intact when the caller joins it with other
            // conditions by AND.
            return "(" + StringUtils.Concat(categoryConditions.ToArray(), " OR ") + ")";
        }

        private static void InitializeDb()
        {
            // Creates the empty database file before the table is made through the connection
            // string.
            SqliteConnection.CreateFile(FileService.DbLogFileName);

            // CreationDate defaults to the database's local time, which the date filters compare
            // against day bounds from DateUtils.
            string commandText = @"CREATE TABLE LogMessage(
                ID INTEGER PRIMARY KEY AUTOINCREMENT, 
                CreationDate Datetime NOT NULL DEFAULT (datetime('now', 'localtime')),
                Version TEXT NOT NULL,
                Category INTEGER NOT NULL,
                Message TEXT NOT NULL
            );";

            SQLiteHelper.ExecuteNonQuery(ConnectionString, commandText, false);
        }
    }
}
