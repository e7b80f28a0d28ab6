using System;
using System.Data;
using System.Data.Common;
using Daldevel.Utils;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// MySQL/MariaDB helpers over MySqlConnector. Values go to the server as parameters; a schema
    /// name, which cannot be one, is quoted as an identifier.
    /// </summary>
    public static class MySQLHelper
    {
        public static void CreateSchema(string schemaName, string connectionString)
        {
            ExecuteNonQuery($"CREATE DATABASE `{schemaName.ProtectBacktick()}`;", connectionString);
        }

        public static int ExecuteNonQuery(string sql, string connectionString)
        {
            using (var connection = NewConnectionSafe(connectionString))
            {
                OpenConnectionSafe(connection);
                using (var command = new MySqlCommand(sql, connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The tables and columns of the connection's database, as the XML of a data set.
        /// </summary>
        public static string GetDatabaseSchema(string connectionString)
        {
            using (var connection = NewConnectionSafe(connectionString))
            {
                OpenConnectionSafe(connection);
                var restrictions = new[] { null, connection.Database };
                var dataSet = new DataSet("Schema");
                foreach (var collection in new[] { "Tables", "Columns" })
                {
                    var table = connection.GetSchema(collection, restrictions);
                    table.TableName = collection;
                    dataSet.Tables.Add(table);
                }

                return dataSet.GetXml();
            }
        }

        /// <summary>
        /// A new, closed connection. Keywords that MySqlConnector does not know (left from other
        /// drivers' connection strings) are dropped instead of failing.
        /// </summary>
        public static MySqlConnection NewConnectionSafe(string connectionString, BaseConnectionDataSource dataSource = null)
        {
            try
            {
                return new MySqlConnection(connectionString);
            }
            catch (ArgumentException)
            {
                var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
                var builder = new MySqlConnectionStringBuilder();
                foreach (string key in source.Keys)
                {
                    try
                    {
                        builder[key] = source[key];
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                return new MySqlConnection(builder.ConnectionString);
            }
        }

        /// <summary>
        /// Opens the connection unless it is open already; true when it is open.
        /// </summary>
        public static bool OpenConnectionSafe(IDbConnection connection, BaseConnectionDataSource dataSource = null)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            return connection.State == ConnectionState.Open;
        }

        public static bool SchemaExists(string schemaName, string connectionString)
        {
            using (var connection = NewConnectionSafe(connectionString))
            {
                OpenConnectionSafe(connection);
                using (var command = new MySqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @name;", connection))
                {
                    command.Parameters.AddWithValue("@name", schemaName);
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Reads the schema's Connections table; empty when that works, else the error message
        /// (which names "schema.Connections'" when the table is missing).
        /// </summary>
        public static string TestSchemaConnection(MySQLConnectionDataSource dataSource)
        {
            try
            {
                using (var connection = NewConnectionSafe(dataSource.ConnectionString, dataSource))
                {
                    OpenConnectionSafe(connection, dataSource);
                    using (var command = new MySqlCommand("SELECT COUNT(*) FROM Connections;", connection))
                    {
                        command.ExecuteScalar();
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
