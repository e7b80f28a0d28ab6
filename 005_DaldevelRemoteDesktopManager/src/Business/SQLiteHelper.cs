#if !Proxy
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class SQLiteHelper
    {
        public const string FILE_ENCRYPTED_OR_NOT_DATABASE = "file is encrypted or is not a database";

        #region Methods

        private static readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim();

        public static void ReleaseReadLock()
        {
            if (readerWriterLock.IsReadLockHeld)
            {
                readerWriterLock.ExitReadLock();
            }
        }

        public static bool ChangePassword(string connectionString, System.Security.SecureString password)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }

            if (string.IsNullOrEmpty(StringUtils.FromSecureString(password)))
            {
                return ClearPassword(connectionString);
            }

            using (var cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    cn.ChangePassword(StringUtils.FromSecureString(password));
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool ClearDB(string connectionString)
        {
            try
            {
                foreach (DataRow row in GetDataTable(connectionString, "select NAME from SQLITE_MASTER where type='table' order by NAME;").Rows)
                {
                    ClearTable(connectionString, row["NAME"].ToString());
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return false;
            }
        }

        public static bool ClearPassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }

            using (var cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    cn.ChangePassword(string.Empty);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static int ClearTable(string connectionString, string table)
        {
            return ExecuteNonQuery(connectionString, $"delete from {table};", false);
        }

        public static bool DatabaseExists(string databaseFile)
        {
            return File.Exists(databaseFile);
        }

        public static bool DatabaseExists(string filePath, string connectionString)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (!File.Exists(filePath))
            {
                return false;
            }

            using (var cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static void Delete(string connectionString)
        {
            SqliteConnection.ClearAllPools();

            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            var sqbuilder = new SqliteConnectionStringBuilder(connectionString);
            string path = sqbuilder.DataSource;

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }

        public static int Delete(string connectionString, string tableName, string where)
        {
            return Delete(connectionString, tableName, where, null);
        }

        public static int Delete(string connectionString, string tableName, string where, SqliteParameter[] parameters)
        {
            return ExecuteNonQuery(connectionString, $"delete from {tableName} where {where};", parameters, false);
        }

        public static int ExecuteNonQuery(string connectionString, string sql, bool rethrow = false)
        {
            return ExecuteNonQuery(connectionString, sql, null, rethrow);
        }

        public static int ExecuteNonQuery(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false)
        {
            using (SqliteConnection cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(cn))
                    {
                        cmd.CommandText = sql;

                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        PrepareDbCommand(cmd);

                        cmd.Prepare();

                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    LogSQLDetails(sql, parameters);
                    LogManager.LogDebug(ex, false, true);

                    if (rethrow)
                    {
                        throw;
                    }

                    return -1;
                }
            }
        }

        public static int ExecuteNonQueryWriteLock(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false)
        {
            using (SqliteConnection cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(cn))
                    {
                        cmd.CommandText = sql;

                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        PrepareDbCommand(cmd);

                        cmd.Prepare();

                        return WriteLock(()=>cmd.ExecuteNonQuery());
                    }
                }
                catch (Exception ex)
                {
                    LogSQLDetails(sql, parameters);
                    LogManager.LogDebug(ex, false, true);

                    if (rethrow)
                    {
                        throw;
                    }

                    return -1;
                }
            }
        }

        public static SqliteDataReader ExecuteReader(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            if (connection == null)
            {
                return null;
            }

            connection.Open();

              using (SqliteCommand cmd = new SqliteCommand(connection))
              {
                cmd.CommandText = sql;
                
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                PrepareDbCommand(cmd);

                return cmd.ExecuteReader();
              }
        }

        public static SqliteDataReader ExecuteReaderReadLock(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            if (connection == null)
            {
                return null;
            }

            connection.Open();

            using (SqliteCommand cmd = new SqliteCommand(connection))
            {
                cmd.CommandText = sql;

                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                PrepareDbCommand(cmd);

                return ReadLock(cmd.ExecuteReader, false);
            }
        }

        public static T ExecuteScalar<T>(string connectionString, string sql, bool rethrow = false, bool logError = true)
        {
            return ExecuteScalar<T>(connectionString, sql, null, rethrow, logError);
        }

        public static T ExecuteScalar<T>(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false, bool logError = true)
        {
            using (SqliteConnection cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(cn))
                    {
                        cmd.CommandText = sql;

                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        PrepareDbCommand(cmd);

                        var retValue = cmd.ExecuteScalar();

                        return retValue == System.DBNull.Value ? default(T) : (T)retValue;
                    }
                }
                catch (Exception ex)
                {
                    if (logError)
                    {
                        LogSQLDetails(sql, parameters);
                        LogManager.LogDebug(ex, false, true);
                    }

                    if (rethrow)
                    {
                        throw;
                    }

                    return default(T);
                }
            }
        }

        public static T ExecuteScalarReadLock<T>(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow = false)
        {
            using (SqliteConnection cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(cn))
                    {
                        cmd.CommandText = sql;

                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        PrepareDbCommand(cmd);

                        var retValue = ReadLock(cmd.ExecuteScalar);
                        return retValue == DBNull.Value ? default(T) : (T)retValue;
                    }
                }
                catch (Exception ex)
                {
                    LogSQLDetails(sql, parameters);
                    LogManager.LogDebug(ex, false, true);

                    if (rethrow)
                    {
                        throw;
                    }
                }
            }

            return default(T);
        }

        public static string GetConnectionString(string inputFile, string password = null)
        {
            if (!File.Exists(inputFile))
            {
                return string.Empty;
            }

            var connectOpts = new SqliteConnectionStringBuilder($"Data Source={inputFile}");

            if (!string.IsNullOrEmpty(password))
            {
                connectOpts.Password = password;
            }

            return connectOpts.ToString();
        }

        public static string GetConnectionString(Dictionary<string, string> connectionOpts)
        {
            string connectionString = string.Empty;

            foreach (var opt in connectionOpts)
            {
                connectionString += $"{opt.Key}={opt.Value}; ";
            }

            connectionString = connectionString.Trim().Substring(0, connectionString.Length - 1);
            return connectionString;
        }

        public static DataTable GetDataTable(string connectionString, string sql, SqliteParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqliteConnection cn = new SqliteConnection(connectionString))
            {
                try
                {
                    cn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(cn))
                    {
                        SqliteDataReader reader;

                        cmd.CommandText = sql;

                        if (parameters != null)
                        {
                            foreach (SqliteParameter parameter in parameters)
                            {
                                cmd.Parameters.Add(parameter);
                            }
                        }

                        reader = cmd.ExecuteReader();
                        dt.Load(reader);
                        reader.Close();
                        cn.Close();

                        return dt;
                    }
                }
                catch (Exception ex)
                {
                    LogSQLDetails(sql, parameters);
                    LogManager.LogDebug(ex, false, true);

                    return null;
                }
            }
        }

        public static DataTable GetDataTable(string connectionString, string sql)
        {
            return GetDataTable(connectionString, sql, null);
        }

        public static int Insert(string connectionString, string tableName, Dictionary<string, string> data)
        {
            string fields = string.Empty;
            string values = string.Empty;
            var parameters = new List<SqliteParameter>();

            foreach (var set in data)
            {
                fields += $" {set.Key},";
                values += " ?,";
                parameters.Add(new SqliteParameter($"@p{parameters.Count}", set.Value ?? string.Empty));
            }

            fields = fields.Substring(0, fields.Length - 1);
            values = values.Substring(0, values.Length - 1);

            return ExecuteNonQuery(connectionString, $"insert into {tableName}({fields}) values({values});", parameters.ToArray(), false);
        }

        /// <summary>
        /// The database file the connection string names, or null (reported) when it does not exist.
        /// </summary>
        private static string ExistingFile(string connectionString, Action<string> report)
        {
            string file = new SqliteConnectionStringBuilder(connectionString).DataSource;

            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                report($"File does not exist ({file})");
                return null;
            }

            return file;
        }

        public static void IntegrityCheckAndReindex(string connectionString, bool cache, Action<string> report)
        {
            string file = ExistingFile(connectionString, report);
            if (file == null)
            {
                return;
            }

            using (var cn = new SqliteConnection(connectionString))
            {
                try
                {
                    const string integrityCheck = "PRAGMA integrity_check;";
                    report(integrityCheck);
                    var integrityReader = ExecuteReader(cn, integrityCheck, null);

                    bool hasContent = false;

                    if (integrityReader != null)
                    {
                        var firstLine = true;

                        while (integrityReader.Read())
                        {
                            var line = integrityReader.GetString(0);

                            if (firstLine)
                            {
                                firstLine = false;

                                if (line == "ok")
                                {
                                    break;
                                }

                                report("======================");
                            }

                            hasContent = true;
                            report(integrityReader.GetString(0));
                        }

                        integrityReader.Close();
                    }

                    if (hasContent)
                    {
                        report(string.Empty);
                    }
                }
                catch (Exception exc)
                {
                    report(exc.Message);
                }

                try
                {
                    report("REINDEX DatabaseInfo;");
                    ExecuteNonQuery(connectionString, "REINDEX DatabaseInfo;", true);
                }
                catch (Exception exc)
                {
                    report(exc.Message);
                }

                try
                {
                    report("REINDEX Connections;");
                    ExecuteNonQuery(connectionString, "REINDEX Connections;", true);
                }
                catch (Exception exc)
                {
                    report(exc.Message);
                }

                if (!cache)
                {
                    return;
                }

                try
                {
                    report("REINDEX Properties;");
                    ExecuteNonQuery(connectionString, "REINDEX Properties;", true);
                }
                catch (Exception exc)
                {
                    report(exc.Message);
                }

                report(string.Empty);
            }
        }

        public static bool IsNetworkDrive(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return path.StartsWith("/Volumes");
        }

        public static bool IsPasswordProtected(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // If the file doesn't exist, it's probably not a database file (so not password protected either)
            if (!File.Exists(path))
            {
                return false;
            }

            return TestConnection(path, string.Empty, false) != string.Empty;
        }

        public static bool IsValidPassword(string path, string password)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }

            // If the file doesn't exist, it's probably not a database file (so not password protected either)
            if (!File.Exists(path))
            {
                return true;
            }

            return TestConnection(path, password, false) == string.Empty;
        }

        public static void PerformCacheAnalysis(string connectionString, bool cache, Action<string> report, ISecurityProvider provider)
        {
            // As the repair and the vacuum: opening a missing file would create it empty, which the
            // data source then takes for an initialized database.
            if (ExistingFile(connectionString, report) == null)
            {
                return;
            }

            report("Information");
            report("===========");
            report("Connections rows : " + ExecuteScalar<object>(connectionString, "select count(*) from Connections;")?.ToString());
            report("Database version : " + ExecuteScalar<object>(connectionString, "select DatabaseVersion from DatabaseInfo;")?.ToString());

            if (cache)
            {
                report("CacheID : " + ExecuteScalar<object>(connectionString, "select CacheID from DatabaseInfo;")?.ToString());
                report("Offline expiry date : " + ExecuteScalar<object>(connectionString, "select Expiration from DatabaseInfo;")?.ToString());
                string settings = ExecuteScalar<string>(connectionString, "select Settings from DatabaseInfo;");
                if (!String.IsNullOrEmpty(settings))
                {
                    settings = settings.Trunc(24, true);
                }
                report("Settings : " + settings);

                Dictionary<string, string> properties = new Dictionary<string, string>();


                using (var cn = new SqliteConnection(connectionString))
                {
                    try
                    {
                        report(string.Empty);
                        report("Properties");
                        report("==========");
                        report($"{"Key", -30} {"Value"}");
                        report($"{new string('-', 30)} {new string('-', 60)}");
                        var reader = ExecuteReader(cn, "select * from Properties order by 1;", null);
                        while (reader.Read())
                        {
                            var key = reader.GetString(0);
                            var value = reader.GetString(1);
                            properties.Add(key, value);
                            if (value.Length > 50)
                            {
                                value = value.Substring(0, 50) + "...";
                            }
                            report($"{key,-30} {value}");
                        }
                    }
                    catch (Exception ex)
                    {
                        report(ex.Message);
                    }
                }
                

                report(string.Empty);
                report("Properties Write Test");
                report("=====================");

                var propertyKey = properties.Keys.FirstOrDefault();
                try
                {
                    string propertyValue = "test";
                    bool forceRemove = false;
                    if (string.IsNullOrEmpty(propertyKey))
                    {
                        forceRemove = true;
                        propertyKey = "myKey";
                    }
                    else
                    {
                        propertyValue = properties[propertyKey];
                    }

                    var params1 = new SqliteParameter[] { new SqliteParameter("@Key", propertyKey), new SqliteParameter("@Value", propertyValue) };
                    ExecuteNonQuery(connectionString, "replace into [Properties] ([Key], [Value]) values (?, ?);", params1);
                    if (forceRemove)
                    {
                        var params2 = new SqliteParameter[] { new SqliteParameter("@Key", propertyKey) };
                        ExecuteNonQuery(connectionString, "delete from [Properties] where [Key] = ?;", params2);
                    }

                    report("Successful");
                }
                catch (Exception ex)
                {
                    report(ex.Message);
                }
        }

            try
            {
                report(string.Empty);
                report("Sessions");
                report("========");

                var dt = GetDataTable(connectionString, "select * from Connections;");

                if (cache)
                {
                    report($"{"Id", -36} {"Connection type",-16} {"Name",-32} {"Group",-32} {"Action", -10}");
                    report($"{new string('-', 36)} {new string('-', 16),-16} {new string('-', 32)} {new string('-', 32)} {new string('-', 10)}");
                }
                else
                {
                    report($"{"Id", -36} {"Connection type",-16} {"Name",-32} {"Group",-32}");
                    report($"{new string('-', 36)} {new string('-', 16),-16} {new string('-', 32)} {new string('-', 32)}");
                }

                foreach (DataRow row in dt.Rows)
                {
                    var id = row[0].ToString();
                    var action = cache ? row[2].ToString() : string.Empty;
                    string name = string.Empty, group = string.Empty, type = string.Empty;

                    var enc = row[1].ToString();
                    if (!String.IsNullOrEmpty(enc))
                    {
                        var xmlDoc = new System.Xml.XmlDocument();
                        if (provider != null)
                        {
                            enc = provider.Decrypt(ConnectionManager.DataSource, Guid.Parse(id), enc);
                        }
                        xmlDoc.LoadXml(enc);
                        name = GetElementValueByName(xmlDoc, "Name") ?? string.Empty;
                        group = GetElementValueByName(xmlDoc, "Group") ?? string.Empty;
                        type = GetElementValueByName(xmlDoc, "ConnectionType") ?? string.Empty;
                    }

                    report($"{id, -36} {StringUtils.Trunc(type, 16, true),-16} {StringUtils.Trunc(name, 32, true),-32} {StringUtils.Trunc(group, 32, true),-20} {action, -10}");
                }
            }
            catch (Exception ex)
            {
                report(ex.Message);
            }

            report(string.Empty);
            report("Loaded Assemblies");
            report("=================");

            var paths = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.FullName.Contains("Sqlite"))
                .Select(l => new
                {
                    Location = string.IsNullOrEmpty(l.Location)
                        ? l.CodeBase.Replace("/", "\\").Replace("file:\\\\\\", string.Empty)
                        : l.Location,
                    GlobalAssemblyCache = l.GlobalAssemblyCache,
                    ImageRuntimeVersion = l.ImageRuntimeVersion,
                    Version = FileVersionInfo.GetVersionInfo(string.IsNullOrEmpty(l.Location) ? l.CodeBase.Replace("/", "\\").Replace("file:\\\\\\", string.Empty) : l.Location).FileVersion.Split(' ').FirstOrDefault()
                })
                .OrderBy(l => !l.GlobalAssemblyCache)
                .ThenBy(l => l.Location)
                .ToList();

            report($"{ "Assembly Cache", -14} {"File Version", -12} {"File"}");
            report($"{new string('-', 14)} {new string('-', 12)} {new string('-', paths.Max(t => t.Location.Length))}");
            foreach (var p in paths)
            {
                report($"{p.GlobalAssemblyCache, -14} {p.Version, -12} {p.Location}");
            }

            report(string.Empty);
        }

        public static void PrepareDbCommand(IDbCommand dbCommand)
        {
            if (dbCommand.Parameters.Count == 0)
            {
                return;
            }

            var sql = dbCommand.CommandText;
            foreach (IDbDataParameter param in dbCommand.Parameters)
            {
                sql = sql.ReplaceFirst("?", param.ParameterName);
            }

            dbCommand.CommandText = sql;
        }

        public static bool SetPassword(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);

            string password = builder.Password;
            builder.Password = null;

            if (string.IsNullOrEmpty(password))
            {
                return true;
            }

            using (var cn = new SqliteConnection(builder.ConnectionString))
            {
                try
                {
                    cn.SetPassword(password);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static string TestConnection(string dbFilename, string password, bool logError = true)
        {
            try
            {
                dbFilename = VariableManager.ExpandVariables(dbFilename);
                ExecuteScalar<long>(GetConnectionString(dbFilename, password), "SELECT 1 FROM sqlite_master limit 1;", true, logError);
                return string.Empty;
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    LogSQLDetails("SELECT 1 FROM sqlite_master limit 1;", null);
                    LogManager.LogDebug(ex, false, true);
                }

                return ex.Message;
            }
        }

        public static int Update(string connectionString, string tableName, Dictionary<string, string> data, string where)
        {
            string vals = string.Empty;
            var parameters = new List<SqliteParameter>();

            if (data.Count >= 1)
            {
                foreach (var val in data)
                {
                    vals += $" {val.Key} = ?,";
                    parameters.Add(new SqliteParameter($"@p{parameters.Count}", val.Value ?? string.Empty));
                }

                vals = vals.Substring(0, vals.Length - 1);
            }

            return ExecuteNonQuery(connectionString, $"update {tableName} set {vals} where {@where};", parameters.ToArray(), false);
        }

        public static void Vacuum(string connectionString, Action<string> report)
        {
            string file = ExistingFile(connectionString, report);
            if (file == null)
            {
                return;
            }

            try
            {
                report(file);
                var initSize = FileUtils.GetFileSize(file) / 1024.0 / 1024.0;
                report($"Size: {initSize,0:N2} MB");

                report("VACUUM;");
                ExecuteNonQuery(connectionString, "VACUUM;", true);

                var finalSize = FileUtils.GetFileSize(file) / 1024.0 / 1024.0;
                report($"Size: {finalSize,0:N2} MB");
            }
            catch (Exception exc)
            {
                report(exc.Message);
            }

            report(string.Empty);
        }

        private static T WriteLock<T>(Func<T> function)
        {
            try
            {
                readerWriterLock.EnterWriteLock();

                if (readerWriterLock.WaitingReadCount <= 0)
                {
                    return function();
                }
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            Thread.Sleep(10);
            return WriteLock(function);
        }

        private static T ReadLock<T>(Func<T> function, bool exit = true)
        {
            try
            {
                readerWriterLock.EnterReadLock();
                return function();
            }
            finally
            {
                if (exit)
                {
                    readerWriterLock.ExitReadLock();
                }
            }
        }

        #endregion Methods

        #region private

        private static string GetElementValueByName(System.Xml.XmlDocument doc, string name)
        {
            System.Xml.XmlNodeList nodes = doc.GetElementsByTagName(name);
            if (nodes.Count > 0)
            {
                return nodes[0].InnerXml;
            }

            return null;
        }

        private static void LogSQLDetails(string sql, SqliteParameter[] parameters)
        {
            if (!ProfileService.IsEnabled)
            {
                return;
            }

            ProfileService.LogDebug(DebugStopwatchManager.AppendThreadId(sql), ProfilerLevel.Info);

            if (parameters != null && !ArrayUtils.IsNullOrEmpty(parameters))
            {
                ProfileService.LogDebug(DebugStopwatchManager.AppendThreadId(parameters.Select(p => $"{p.ParameterName}:{p.Value}").Aggregate(string.Empty, (n, p) => $"{n}\n{p}")), ProfilerLevel.Info);
            }
        }

        #endregion
    }
}

#endif
