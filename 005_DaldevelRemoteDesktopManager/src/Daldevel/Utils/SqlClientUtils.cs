using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Daldevel.Utils
{
    /// <summary>
    /// SQL Server helpers for setting up a database: the server-wide statements run against the
    /// master database.
    /// </summary>
    public static class SqlClientUtils
    {
        public static string ChangeConnectionStringDatabase(string connectionString, string database)
        {
            return new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database }.ConnectionString;
        }

        /// <summary>
        /// True when the Azure database is online, as it is some time after its creation.
        /// </summary>
        public static bool CheckAzureDatabaseReady(string database, string connectionString)
        {
            var state = ExecuteScalar<string>("SELECT state_desc FROM sys.databases WHERE name = @name", ChangeConnectionStringDatabase(connectionString, "master"), new SqlParameter("@name", database));
            return string.Equals(state, "ONLINE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// maxSize is a size such as "1 GB"; edition and service objective are Azure names such as
        /// "Standard" and "S0".
        /// </summary>
        public static void CreateAzureDatabase(string database, string connectionString, string maxSize, string edition, string serviceObjective)
        {
            var size = Regex.Match(maxSize ?? string.Empty, @"^\s*(\d+)\s*(MB|GB|TB)\s*$", RegexOptions.IgnoreCase);
            if (!size.Success)
            {
                throw new ArgumentException("Invalid database size: " + maxSize, nameof(maxSize));
            }

            ExecuteScalar<object>(
                "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name) + N' (EDITION = ' + QUOTENAME(@edition, '''') + N', SERVICE_OBJECTIVE = ' + QUOTENAME(@objective, '''') + N', MAXSIZE = ' + @size + N')'; EXEC(@sql);",
                ChangeConnectionStringDatabase(connectionString, "master"),
                new SqlParameter("@name", database),
                new SqlParameter("@edition", edition),
                new SqlParameter("@objective", serviceObjective),
                new SqlParameter("@size", size.Groups[1].Value + " " + size.Groups[2].Value.ToUpperInvariant()));
        }

        public static void CreateDatabase(string database, string connectionString)
        {
            ExecuteScalar<object>("DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql);", ChangeConnectionStringDatabase(connectionString, "master"), new SqlParameter("@name", database));
        }

        public static bool DatabaseExists(string database, string connectionString)
        {
            var count = ExecuteScalar<int>("SELECT COUNT(*) FROM sys.databases WHERE name = @name", ChangeConnectionStringDatabase(connectionString, "master"), new SqlParameter("@name", database));
            return count > 0;
        }

        /// <summary>
        /// Runs a script; lines holding only GO separate its batches, as in the SQL Server tools.
        /// </summary>
        public static void ExecuteNonQuery(string script, string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch))
                    {
                        continue;
                    }

                    using (var command = new SqlCommand(batch, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public static DataSet GetDataSet(string sql, string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var adapter = new SqlDataAdapter(sql, connection))
            {
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        public static T ExecuteScalar<T>(string sql, IDbDataParameter[] parameters, string connectionString)
        {
            return ExecuteScalar<T>(sql, connectionString, parameters);
        }

        /// <summary>
        /// The first column of the first row, converted; the default value when there is none.
        /// </summary>
        public static T ExecuteScalar<T>(string sql, string connectionString, params IDbDataParameter[] parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                }

                connection.Open();
                var result = command.ExecuteScalar();
                return result == null || result is DBNull ? default(T) : (T)Convert.ChangeType(result, typeof(T));
            }
        }
    }
}
