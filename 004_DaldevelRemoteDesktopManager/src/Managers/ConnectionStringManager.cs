/*
 * Maps data source and data provider enum values to and from the display names shown for them, and
 * reads or rewrites host, user and password values inside connection strings. Reads try each alias
 * from HostParamNames, UserIdParamNames or PasswordParamNames in order.
 * UpdateConnectionStringToNewValue finds the alias already present, or falls back to a
 * provider-specific default keyword, and then writes through SetParamValueInConnectionString.
 * Every parse goes through WithBuilder, which tries the SQL Server builder first and then the
 * general builder. The only mutable state is the cached SQL Compact probe result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{    public static class ConnectionStringManager
    {
        /// <summary>
        /// The FromDisplayName methods match these exact strings, so changing one also changes
        /// which incoming display names are recognised.
        /// </summary>
        public const string DataProviderOdbcDataProviderDisplayName = ".NET Framework Data Provider for ODBC";
        public const string DataProviderOleDBDataProviderDisplayName = ".NET Framework Data Provider for OLE DB";
        public const string DataProviderOracleDataProviderDisplayName = ".NET Framework Data Provider for Oracle";
        public const string DataProviderSqlDataProviderDisplayName = ".NET Framework Data Provider for SQL Server";
        public const string DataSourceAccessDataSourceDisplayName = "Microsoft Access Database File";
        public const string DataSourceOdbcDataSourceDisplayName = "Microsoft ODBC Data Source";
        public const string DataSourceOracleDataSourceDisplayName = "Oracle Database";
        public const string DataSourceSqlDataSourceDisplayName = "Microsoft SQL Server";
        public const string DataSourceSqlFileDataSourceDisplayName = "Microsoft SQL Server Database File";
        /// <summary>
        /// Readonly and set to empty, so SqlCeDataProviderDisplayName stays empty and
        /// DataProviderDisplayNames takes its four-entry branch.
        /// </summary>
        private static readonly string sqlCeDataProviderDisplayName = string.Empty;
        private static readonly string sqlCeDataSourceDisplayName = string.Empty;
        /// <summary>
        /// Null means the assembly has not been probed yet; after the first read of
        /// IsSqlCompactInstalled it holds true or false for the life of the process.
        /// </summary>
        private static bool? isSqlCompactInstalled;

        /// <summary>
        /// Each read builds a new array, so callers may change the result without affecting later
        /// reads.
        /// </summary>
        public static string[] DataProviderDisplayNames
        {
            get
            {
                // The SQL CE provider name is appended as a fifth entry only when it is non-empty,
                // so the list never shows a blank choice.
                if (string.IsNullOrEmpty(SqlCeDataProviderDisplayName))
                    return new string[]
                    {
                        DataProviderSqlDataProviderDisplayName,
                        DataProviderOracleDataProviderDisplayName,
                        DataProviderOleDBDataProviderDisplayName,
                        DataProviderOdbcDataProviderDisplayName,

                    };

                return new string[]
                {
                        DataProviderSqlDataProviderDisplayName,
                        DataProviderOracleDataProviderDisplayName,
                        DataProviderOleDBDataProviderDisplayName,
                        DataProviderOdbcDataProviderDisplayName,
                        SqlCeDataProviderDisplayName
                };
            }
        }

        public static string[] DataSourceDisplayNames
        {
            get
            {
                return new[]
                    {
                        DataSourceSqlDataSourceDisplayName,
                        DataSourceSqlFileDataSourceDisplayName,
                        DataSourceOracleDataSourceDisplayName,
                        DataSourceAccessDataSourceDisplayName,
                        DataSourceOdbcDataSourceDisplayName,

                    };
            }
        }
         /// <summary>
         /// Order matters: lookups return the first alias found, and entry 0, "Host", is the marker
         /// GetDefaultParamNameWithDataProviderTypeAndParamName compares against.
         /// </summary>
         public static string[] HostParamNames
        {
            get
            {
                return new []
                {
                    "Host", "Location", "Data Source", "Server", "DSURL", "System", "DataSource", "SRVR"
                };
            }
        }

        public static bool IsSqlCompactInstalled
        {
            get
            {
                // Probes only on first access; later reads return the cached answer without
                // loading anything.
                if (!isSqlCompactInstalled.HasValue)
                {
                    try
                    {
                        // Any assembly that loads under that partial name counts as installed; a
                        // null result or any exception counts as not installed.
                        System.Reflection.Assembly a = System.Reflection.Assembly.LoadWithPartialName("System.Data.SqlServerCe");
                        isSqlCompactInstalled = a != null;
                    }
                    catch
                    {
                        isSqlCompactInstalled = false;
                    }
                }

                return isSqlCompactInstalled.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Entry 0, "Password", is the marker that selects the provider-specific password keyword
        /// when none is present.
        /// </summary>
        public static string[] PasswordParamNames
        {
            get
            {
                return new []
                {
                    "Password", "Pwd"
                };
            }
        }

        public static string SqlCeDataProviderDisplayName
        {
            get { return sqlCeDataProviderDisplayName; }
        }

        /// <summary>
        /// Entry 0, "User ID", is compared exactly, so passing a list whose first entry differs in
        /// case does not select the user-id default.
        /// </summary>
        public static string[] UserIdParamNames
        {
            get
            {
               return new []
                {
                    "User ID", "User", "UID"
                };
            }
        }

        /// <summary>
        /// Enum values without a case give an empty string;
        /// GetDataProvidersDisplayNamesFromDataSource passes those empties through unchanged.
        /// </summary>
        public static string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.Sql:
                    return DataProviderSqlDataProviderDisplayName;
                case ConnectionStringDataProviderType.Oracle:
                    return DataProviderOracleDataProviderDisplayName;
                case ConnectionStringDataProviderType.OleDB:
                    return DataProviderOleDBDataProviderDisplayName;
                case ConnectionStringDataProviderType.Odbc:
                    return DataProviderOdbcDataProviderDisplayName;
                default:
                    return string.Empty;

            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive; null, unknown or SQL CE names all fall back
        /// to Sql rather than failing.
        /// </summary>
        public static ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName)
        {
            if (DataProviderOdbcDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.Odbc;
            if (DataProviderSqlDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.Sql;
            if (DataProviderOracleDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.Oracle;
            if (DataProviderOleDBDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.OleDB;
            return ConnectionStringDataProviderType.Sql;
        }

        /// <summary>
        /// Lists the providers that can open each kind of source, preferred first. For example,
        /// Oracle gives [Oracle, OleDB]. An unknown source gives an empty array.
        /// </summary>
        public static ConnectionStringDataProviderType[] GetDataProviderTypesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.Sql:
                    return new[]{ConnectionStringDataProviderType.Sql, ConnectionStringDataProviderType.OleDB};
                case ConnectionStringDataSourceType.SqlFile:
                    return new[]{ConnectionStringDataProviderType.Sql};
                case ConnectionStringDataSourceType.Oracle:
                    return new[]{ConnectionStringDataProviderType.Oracle, ConnectionStringDataProviderType.OleDB};
                case ConnectionStringDataSourceType.Access:
                    return new[]{ConnectionStringDataProviderType.OleDB};
                case ConnectionStringDataSourceType.Odbc:
                    return new[]{ConnectionStringDataProviderType.Odbc};
                default:
                    return new ConnectionStringDataProviderType[0];
            }
        }

        /// <summary>
        /// Keeps the order from GetDataProviderTypesFromDataSource. For example, Sql gives the SQL
        /// Server provider name followed by the OLE DB name.
        /// </summary>
        public static string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            ConnectionStringDataProviderType[] providerTypes = GetDataProviderTypesFromDataSource(sourceType);
            List<string> providers = new List<string>();
            providerTypes.ForEach(providerType => providers.Add(GetDataProviderDisplayNameFromType(providerType)));
            return providers.ToArray();
        }

        public static string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.Sql:
                    return DataSourceSqlDataSourceDisplayName;
                case ConnectionStringDataSourceType.SqlFile:
                    return DataSourceSqlFileDataSourceDisplayName;
                case ConnectionStringDataSourceType.Oracle:
                    return DataSourceOracleDataSourceDisplayName;
                case ConnectionStringDataSourceType.Access:
                    return DataSourceAccessDataSourceDisplayName;
                case ConnectionStringDataSourceType.Odbc:
                    return DataSourceOdbcDataSourceDisplayName;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// As with providers, an unrecognised or null name maps to Sql, so callers cannot tell a
        /// bad name from a real SQL Server choice.
        /// </summary>
        public static ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName)
        {
            if (DataSourceAccessDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.Access;
            if (DataSourceOdbcDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.Odbc;
            if (DataSourceOracleDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.Oracle;
            if (DataSourceSqlDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.Sql;
            if (DataSourceSqlFileDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.SqlFile;
            return ConnectionStringDataSourceType.Sql;
        }

        /// <summary>
        /// The order of paramNames sets the priority. For example, with "Host=srv1;Pwd=x" and
        /// HostParamNames, the SQL builder rejects "Host", the general builder finds it first, and
        /// "srv1" is returned. Empty input, no matching alias, or a string neither builder can
        /// parse all give an empty string.
        /// </summary>
        public static string GetParamValueFromConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
                return string.Empty;
            return WithBuilder(connectionString, csb =>
            {
                foreach (string possibleParamName in paramNames)
                {
                    object paramValue;
                    if (csb.TryGetValue(possibleParamName, out paramValue))
                        return paramValue.ToString();
                }
                return string.Empty;
            });
        }

        /// <summary>
        /// A Sql connection qualifies only with SQL database credentials, and a group only when its
        /// group type is Sql. Configured RDP files always qualify, and every other type or null
        /// does not.
        /// </summary>
        public static bool SupportConnectionString(Connection connection)
        {
            if (connection == null)
                return false;
            switch (connection.ConnectionType)
            {
                case ConnectionType.Sql:
                    return
                        connection.Credentials.CredentialType ==
                        CredentialResolverConnectionType.SQLDatabase;
                case ConnectionType.Group:
                    return connection.GroupDetails.GroupType == GroupConnectionType.Sql;
                case ConnectionType.RDPConfiguredFile:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// paramNames must hold at least one entry, because entry 0 is read whenever no alias is
        /// found. For example, with "Data Source=a" and PasswordParamNames under Odbc, no password
        /// alias is found, so "Pwd" is chosen and added.
        /// </summary>
        public static string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType)
        {
            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(newValue))
                return string.Empty;
            // An alias that is already present is reused, so an existing "Pwd" is updated in place
            // rather than a second "Password" key being added.
            string currentParamName = GetParamNameInConnectionString(connectionString, paramNames);
            if(string.IsNullOrEmpty(currentParamName))
                currentParamName = GetDefaultParamNameWithDataProviderTypeAndParamName(providerType, paramNames[0]);
            // An empty result here means paramNames[0] is not one of the three marker names, so
            // the string is returned as empty instead of receiving an unnamed key.
            if (string.IsNullOrEmpty(currentParamName))
                return string.Empty;
            return SetParamValueInConnectionString(connectionString, currentParamName, newValue);
        }

        /// <summary>
        /// SQL Server and Oracle default to "Data Source", OLE DB and ODBC to "Server", and unknown
        /// providers fall back to the SQL-style keyword.
        /// </summary>
        private static string GetDefaultHostParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.Sql:
                case ConnectionStringDataProviderType.Oracle:
                    return "Data Source";
                case ConnectionStringDataProviderType.OleDB:
                case ConnectionStringDataProviderType.Odbc:
                    return "Server";
                default:
                    return "Data Source";
            }
        }

        /// <summary>
        /// Matches only the first entry of each alias list; any other name gives an empty string,
        /// which the caller treats as nothing to set.
        /// </summary>
        private static string GetDefaultParamNameWithDataProviderTypeAndParamName(ConnectionStringDataProviderType providerType, string paramName)
        {
            if (paramName == HostParamNames[0])
                return GetDefaultHostParamNameForDataProviderType(providerType);
            if (paramName == UserIdParamNames[0])
                return GetDefaultUserIdParamNameForDataProviderType(providerType);
            if (paramName == PasswordParamNames[0])
                return GetDefaultPasswordParamNameForDataProviderType(providerType);
            return string.Empty;
        }

        /// <summary>
        /// Follows the same split as the host keyword: "Password" for SQL Server and Oracle, "Pwd"
        /// for OLE DB and ODBC.
        /// </summary>
        private static string GetDefaultPasswordParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.Sql:
                case ConnectionStringDataProviderType.Oracle:
                    return "Password";
                case ConnectionStringDataProviderType.OleDB:
                case ConnectionStringDataProviderType.Odbc:
                    return "Pwd";
                default:
                    return "Password";
            }
        }

        /// <summary>
        /// The defaults use "User Id" and "Uid" casing, which is not the casing in
        /// UserIdParamNames; connection-string keywords are matched case-insensitively, so both
        /// forms name the same key.
        /// </summary>
        private static string GetDefaultUserIdParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.Sql:
                case ConnectionStringDataProviderType.Oracle:
                    return "User Id";
                case ConnectionStringDataProviderType.OleDB:
                case ConnectionStringDataProviderType.Odbc:
                    return "Uid";
                default:
                    return "User Id";
            }
        }

        /// <summary>
        /// Returns the alias exactly as it is spelled in paramNames, not as it appears in the
        /// string, so the later write uses the caller's spelling.
        /// </summary>
        private static string GetParamNameInConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
                return string.Empty;
            return WithBuilder(connectionString, csb =>
            {
                foreach (string paramName in paramNames)
                {
                    if (csb.ContainsKey(paramName))
                        return paramName;
                }
                return string.Empty;
            });
        }

        /// <summary>
        /// Adding a name the SQL builder does not know throws, and the string is then rewritten
        /// with the general builder, so OleDB or Odbc defaults such as "Pwd" are kept.
        /// </summary>
        private static string SetParamValueInConnectionString(string connectionString, string paramName, string newValue)
        {
            // An empty input string gives an empty result even when newValue is non-empty, so this
            // method cannot build a connection string from nothing.
            if (string.IsNullOrEmpty(connectionString))
                return string.Empty;
            return WithBuilder(connectionString, csb =>
            {
                // Rebuilding through the builder normalises the string, so keywords and spacing in
                // the result can differ from the input even when nothing changes.
                // Removing first and then adding again means an empty newValue deletes the key
                // instead of writing an empty value.
                if (csb.ContainsKey(paramName))
                {
                    csb.Remove(paramName);
                    if (!string.IsNullOrEmpty(newValue))
                        csb.Add(paramName, newValue);
                    return csb.ConnectionString;
                }
                if (!string.IsNullOrEmpty(newValue))
                    csb.Add(paramName, newValue);
                return csb.ConnectionString;
            });
        }

        /// <summary>
        /// Runs use on the SQL Server builder of the string. SqlConnectionStringBuilder accepts
        /// only SQL Server keywords and their synonyms, so where it throws, use runs again on the
        /// general builder; where that throws too, the result is empty.
        /// </summary>
        private static string WithBuilder(string connectionString, Func<DbConnectionStringBuilder, string> use)
        {
            try
            {
                return use(new SqlConnectionStringBuilder(connectionString));
            }
            catch (Exception)
            {
                try
                {
                    // use may run twice, once on each builder, so any work it did on the SQL
                    // builder before that builder threw is repeated on a fresh general builder.
                    return use(new DbConnectionStringBuilder { ConnectionString = connectionString });
                }
                catch (Exception)
                {
                    // Empty here means neither builder could parse the string or use failed on
                    // both, and callers cannot tell that apart from a missing value.
                    return string.Empty;
                }
            }
        }
    }
}
