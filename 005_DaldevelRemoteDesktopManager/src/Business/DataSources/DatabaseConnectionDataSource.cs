/*
 * Loads and saves remote-connection records in a relational database. It also stores access
 * requests, per-user roaming settings, connection overrides, data-source settings and licenses in
 * the same database. SQL is written with '?' placeholders, and PrepareDbCommand rewrites each one
 * to the name of the matching parameter, in order. Most helpers open a short-lived connection per
 * call; the overloads that take an IDbConnection or IDbTransaction run on the caller's connection
 * instead. Loading connections builds one templated SELECT, fills its placeholders step by step
 * (columns, repository filter, cache version filter, deleted rows, max version, repository row),
 * and reads the result sets back in that same order. The rows are then decrypted and deserialized
 * into Connection objects, while saving encrypts each connection and inserts or updates it inside
 * one transaction.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.AddOn.Controls;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;
using AccessRequestEntity = Daldevel.RemoteDesktopManager.Business.Entities.AccessRequestEntity;
using ArrayUtils = Daldevel.Utils.ArrayUtils;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;
using DataRowHelper = Daldevel.RemoteDesktopManager.Business.DataRowHelper;
using DataSourceSettingHistoryEntity = Daldevel.RemoteDesktopManager.Business.Entities.DataSourceSettingHistoryEntity;
using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;
using ErrorManager = Daldevel.RemoteDesktopManager.Managers.ErrorManager;
using ISecurityProvider = Daldevel.RemoteDesktopManager.Business.ISecurityProvider;
using IWindow = Core.IWindow;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using MultiVaultSearchItemData = Daldevel.RemoteDesktopManager.Business.MultiVaultSearchItemData;
using MultiVaultSearchItemParameters = Daldevel.RemoteDesktopManager.Business.MultiVaultSearchItemParameters;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using UserCancelConnectionException = Daldevel.RemoteDesktopManager.Business.UserCancelConnectionException;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

#endregion

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public abstract class DatabaseConnectionDataSource : BaseConnectionDataSource, IDatabaseConnectionDataSource, IDatabaseUpdater
    {
        /// <summary>
        /// Column names in DatabaseInfo; CacheFieldName picks one of the two depending on
        /// SessionCachingType, and both GetConnectionCacheID and ProcessDataSourceSettings read
        /// through it.
        /// </summary>
        private const string CONNECTIONCACHEID = "ConnectionCacheID";
        private const string INTELLIGENTCACHEID = "IntelligentCacheID";

        /// <summary>
        /// Raw value as assigned; the AdvancedParameters getter normalizes its line endings on
        /// every read rather than storing the normalized form.
        /// </summary>
        private string advancedParameters;

        #region Methods

        public static string BuildPredicates(List<string> predicates)
        {
            if (predicates == null || predicates.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(" AND ", predicates);
        }

        /// <summary>
        /// Gives DBNull for a null or empty string and whenever StringUtils.ToGuid yields
        /// Guid.Empty; otherwise it parses the text with the Guid constructor, so the result is a
        /// boxed Guid ready to be a parameter value.
        /// </summary>
        public static object ToDBGuid(string value)
        {
            if (string.IsNullOrEmpty(value) || StringUtils.ToGuid(value) == Guid.Empty)
            {
                return DBNull.Value;
            }

            return new Guid(value);
        }

        /// <summary>
        /// Upgrade completion hook; a silent upgrade skips the success message box entirely.
        /// </summary>
        public virtual void AfterUpgrade(bool silent)
        {
            if (silent)
            {
                return;
            }

            UIManager.ShowMessage(MsgResources.DatabaseUpgradeSuccessful);
        }

        /// <summary>
        /// Copies the database-login settings from this instance onto the passed data source, after
        /// base.Assign has handled the common settings; a null argument or a non-database data
        /// source stops before any database-specific field is touched.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            base.Assign(dataSource);

            var ads = dataSource as DatabaseConnectionDataSource;

            if (ads == null)
            {
                return;
            }

            // Only the stored, encoded password is copied; DBLoginPassword is computed from
            // SafeDBLoginPassword, so copying both fields would be redundant.
            ads.AllowBetaDatabaseUpgrade = this.AllowBetaDatabaseUpgrade;
            ads.UseDBLogin = this.UseDBLogin;
            ads.SafeDBLoginPassword = this.SafeDBLoginPassword;
            ads.DBLoginUserName = this.DBLoginUserName;
        }

        public virtual void BeforeUpgrade(bool silent)
        {
        }

        /// <summary>
        /// Wipes the legacy per-user connection blob and stamps a fresh cache ID on the user row so
        /// any cache comparing PersonalConnectionCacheID sees a change; a null userID does nothing.
        /// </summary>
        public override void ClearOldStyleUserVault(Guid? userID)
        {
            if (!userID.HasValue)
            {
                return;
            }

            // Uses named parameters directly, so PrepareDbCommand's '?' rewriting finds nothing to
            // replace here.
            string sql = @"UPDATE " + this.SQLTablePrefix + @"UserAccount
SET PersonalConnections = @PersonalConnections,
    PersonalConnectionCacheID = @PersonalConnectionCacheID
WHERE ID = @ID;";

            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@PersonalConnections", DBNull.Value),
                this.CreateParameter("@PersonalConnectionCacheID", this.GetGuidValue(Guid.NewGuid())),
                this.CreateParameter("@ID", userID.Value),
            };

            this.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Bare command factory: it only sets the text, adds no parameters and does not call
        /// PrepareDbCommand, so callers using '?' placeholders with this overload must add
        /// parameters and call PrepareDbCommand themselves, as GetInitialConnectionRoot does.
        /// </summary>
        public virtual IDbCommand CreateDbCommand(string sql, IDbConnection dbConnection)
        {
            var sqlCommand = dbConnection.CreateCommand();
            sqlCommand.CommandText = sql;

            return sqlCommand;
        }

        /// <summary>
        /// Builds the command on the transaction's own connection and then enlists it; SqlClient
        /// refuses to execute a command on a connection with a pending local transaction unless
        /// Transaction is set to that transaction.
        /// </summary>
        public virtual IDbCommand CreateDbCommand(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters, int commandTimeout = -1, bool prepareCommand = true)
        {
            var command = this.CreateDbCommand(sql, dbTransaction.Connection, parameters, commandTimeout, prepareCommand);
            command.Transaction = dbTransaction;

            return command;
        }

        /// <summary>
        /// The order of steps matters: parameters must be in the collection before PrepareDbCommand
        /// runs, because it maps each '?' to the parameter at the same position.
        /// </summary>
        public virtual IDbCommand CreateDbCommand(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters, int commandTimeout = -1, bool prepareCommand = true)
        {
            var command = this.CreateDbCommand(sql, dbConnection);

            // -1 means "keep the provider default" (30 seconds for SqlClient); PrepareDbCommand
            // may still raise it to this data source's CommandTimeout.
            if (commandTimeout != -1)
            {
                command.CommandTimeout = commandTimeout;
            }

            if (!ArrayUtils.IsNullOrEmpty(parameters))
            {
                AddParameters(command, parameters);
            }

            // Passing prepareCommand false leaves '?' placeholders untouched, which only works for
            // SQL that already uses named parameters.
            if (prepareCommand)
            {
                this.PrepareDbCommand(command);
            }

            return command;
        }

        /// <summary>
        /// Convenience overload for the configured database (not master).
        /// </summary>
        public IDbConnection CreateDbConnection(int? connectTimeout = null)
        {
            return this.CreateDbConnection(false, connectTimeout);
        }

        /// <summary>
        /// The master flag asks InjectConnectionString to target the "master" database; the base
        /// InjectConnectionString ignores both that name and the timeout and returns the string
        /// unchanged, so only subclasses make them effective.
        /// </summary>
        public virtual IDbConnection CreateDbConnection(bool master, int? connectTimeout = null)
        {
            var connectionString = this.InjectConnectionString(this.ConnectionString, (master) ? "master" : null, connectTimeout);

            // ReadyToQueryDatabase is refreshed on every connection created through this path, and
            // DatabaseVersion reads it to choose between the database and the offline engine.
            this.ReadyToQueryDatabase = this.IsReadyToQueryDatabase();
            return this.CreateDbConnection(connectionString);
        }

        /// <summary>
        /// Returns null for an empty connection string instead of throwing; callers such as
        /// DeleteConnection and SaveConnections check for null and return false.
        /// </summary>
        public virtual IDbConnection CreateDbConnection(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// DbType is set after the value so it overrides whatever type the provider would infer
        /// from the value.
        /// </summary>
        public virtual IDbDataParameter CreateParameter(string name, DbType dbType, object value)
        {
            var parameter = this.CreateParameter(name, value);
            parameter.DbType = dbType;
            return parameter;
        }

        public virtual IDbDataParameter CreateParameter(string name, DbType dbType, object value, int size)
        {
            var parameter = this.CreateParameter(name, value);
            parameter.Size = size;
            parameter.DbType = dbType;
            return parameter;
        }

        /// <summary>
        /// Factory used by every parameter list in this class; the provider-specific instance comes
        /// from the protected CreateParameter(), a SqlParameter by default.
        /// </summary>
        public virtual IDbDataParameter CreateParameter(string name, object value)
        {
            var parameter = this.CreateParameter();
            parameter.ParameterName = name;

            // SqlClient treats a parameter whose Value is null as not supplied and fails the
            // command, so null is turned into DBNull to send SQL NULL instead.
            if (value == null)
            {
                value = DBNull.Value;
            }

            parameter.Value = value;
            return parameter;
        }

        public bool DatabaseBreakingChangeScriptsPrompt()
        {
            return UIManager.ShowConfirmationMessage(MsgResources.RunDatabaseBreakingChangeScripts, false, MessageBoxIcon.Exclamation);
        }

        public virtual void DatabaseVersionInit(int dbVersion)
        {
        }

        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            using (var dbConnection = this.CreateDbConnection())
            {
                if (dbConnection == null)
                {
                    return false;
                }

                this.OpenConnection(dbConnection);

                // The transaction is not in a using block; disposing the connection at the end of
                // the using ends it if neither Commit nor Rollback ran.
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    Todo.DeleteTodos(connection, dbTransaction);
                    this.DeleteConnection(connection, dbTransaction);
                    Attachment.DeleteAttachments(connection, dbTransaction);

                    dbTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rollback swallows its own errors so the original exception is the one logged
                    // and shown.
                    this.Rollback(dbTransaction);
                    LogManager.LogError(ex);
                    UIManager.ShowMessage(ex.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Reports success only when exactly one row was deleted; a missing ID (0 rows) returns
        /// false.
        /// </summary>
        public override bool DeleteDataSourceSettingHistory(int historyId)
        {
            string sql = @"DELETE FROM " + this.SQLTablePrefix + @"DataSourceSettingHistory WHERE ID = @ID";

            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@ID", historyId)
            };

            // ExecuteNonQuery opens its own connection here, so this delete is committed
            // immediately and is not part of any caller's transaction.
            if (this.ExecuteNonQuery(sql, parameters) == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The cast to IDbDataParameter[] picks the parameters overload; a bare null would be
        /// ambiguous with the IDbTransaction and IDbConnection overloads.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            return this.ExecuteNonQuery(sql, (IDbDataParameter[])null);
        }

        public int ExecuteNonQuery(string sql, IDbDataParameter[] parameters)
        {
            return this.ExecuteNonQuery(sql, parameters, -1);
        }

        /// <summary>
        /// Self-contained overload: opens a dedicated connection, runs the statement and disposes
        /// everything; the return value is the provider's affected-row count.
        /// </summary>
        public int ExecuteNonQuery(string sql, IDbDataParameter[] parameters, int commandTimeout)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection())
                {
                    this.OpenConnection(connection);

                    using (var command = this.CreateDbCommand(sql, connection, parameters, commandTimeout))
                    {
                        return command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the transaction's connection, so the caller keeps ownership of commit and
        /// rollback.
        /// </summary>
        public int ExecuteNonQuery(string sql, IDbTransaction dbTransaction)
        {
            return this.ExecuteNonQuery(sql, dbTransaction, null, -1);
        }

        public int ExecuteNonQuery(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters, int commandTimeout = -1)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbTransaction, parameters, commandTimeout))
                {
                    return dbCommand.ExecuteNonQuery();
                }
            }
        }

        public int ExecuteNonQuery(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters = null, int commandTimeout = -1)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbConnection, parameters, commandTimeout))
                {
                    return dbCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The command is disposed on return while the reader stays open; the caller owns the
        /// reader and must finish reading it before the connection is closed.
        /// </summary>
        public virtual IDataReader ExecuteReader(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters = null)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbConnection, parameters))
                {
                    return dbCommand.ExecuteReader();
                }
            }
        }

        public virtual IDataReader ExecuteReader(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters = null)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbTransaction, parameters))
                {
                    return dbCommand.ExecuteReader();
                }
            }
        }

        /// <summary>
        /// Builds a log line listing each parameter on its own line as name:value, but only when
        /// the Sql profiler level is active; otherwise it returns null and skips the string work.
        /// </summary>
        protected static string FormatLogSQL(IDbCommand command)
        {
            if (!BusinessManager.OptionService.IsProfilerLevel(ProfilerLevel.Sql))
            {
                return null;
            }

            var value = "--> " + command.CommandText;

            // Parameter names containing "Password" (any case) are printed as ***, e.g.
            // "@DBLoginPassword:***"; byte arrays such as version stamps are printed as hex via
            // ToHex.
            return command.Parameters.Cast<IDataParameter>().Aggregate(value, (current, parameter) => string.Format("{0}{1}    {2}:{3}", current, Environment.NewLine, parameter.ParameterName, IsSecretParameter(parameter) ? "***" : (parameter.Value as byte[])?.ToHex(true) ?? parameter.Value));
        }

        /// <summary>
        /// Unlike the command overload, this always builds the string, even when SQL profiling is
        /// off, and never includes parameter values.
        /// </summary>
        protected static string FormatLogSQL(string sql)
        {
            return "--> " + sql;
        }

        private static bool IsSecretParameter(IDataParameter parameter)
        {
            return parameter.ParameterName != null && parameter.ParameterName.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// DBNull becomes default(T); a non-null value is unboxed directly, so the column's CLR
        /// type must match T exactly, e.g. an int column read as ExecuteScalar&lt;long&gt; throws
        /// an InvalidCastException.
        /// </summary>
        public T ExecuteScalar<T>(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbTransaction, parameters))
                {
                    var value = dbCommand.ExecuteScalar();

                    if (value == DBNull.Value)
                    {
                        return default(T);
                    }

                    // When the query returns no rows ExecuteScalar yields null, and the cast gives
                    // null for reference types such as string or object.
                    return (T)value;
                }
            }
        }

        public T ExecuteScalar<T>(string sql)
        {
            return this.ExecuteScalar<T>(sql, null);
        }

        public virtual T ExecuteScalar<T>(string sql, IDbDataParameter[] parameters)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection())
                {
                    this.OpenConnection(connection);

                    using (var command = this.CreateDbCommand(sql, connection, parameters))
                    {
                        var value = command.ExecuteScalar();

                        if (value == DBNull.Value)
                        {
                            return default(T);
                        }

                        return (T)value;
                    }
                }
            }
        }

        public T ExecuteScalar<T>(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters = null)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbConnection, parameters))
                {
                    var value = dbCommand.ExecuteScalar();

                    if (value == DBNull.Value)
                    {
                        return default(T);
                    }

                    return (T)value;
                }
            }
        }

        /// <summary>
        /// Integer flavour used for count(*) checks; DBNull maps to 0 and Convert.ToInt32 accepts
        /// any numeric type the provider returns, e.g. a long count.
        /// </summary>
        public int ExecuteScalar(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbTransaction, parameters))
                {
                    var value = dbCommand.ExecuteScalar();

                    if (value == DBNull.Value)
                    {
                        return 0;
                    }

                    // Convert.ToInt32 throws OverflowException for values outside the int range.
                    return Convert.ToInt32(value);
                }
            }
        }

        public int ExecuteScalar(string sql, IDbDataParameter[] parameters)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection())
                {
                    this.OpenConnection(connection);

                    using (var command = this.CreateDbCommand(sql, connection, parameters))
                    {
                        var value = command.ExecuteScalar();

                        if (value == DBNull.Value)
                        {
                            return 0;
                        }

                        return Convert.ToInt32(value);
                    }
                }
            }
        }

        public int ExecuteScalar(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters = null)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var dbCommand = this.CreateDbCommand(sql, dbConnection, parameters))
                {
                    var value = dbCommand.ExecuteScalar();

                    if (value == DBNull.Value)
                    {
                        return 0;
                    }

                    return Convert.ToInt32(value);
                }
            }
        }

        /// <summary>
        /// Scripts on a plain connection get a 300-second timeout; PrepareDbCommand can only raise
        /// it further if CommandTimeout is larger.
        /// </summary>
        public virtual int ExecuteScript(string script, IDbConnection dbConnection)
        {
            return this.ExecuteNonQuery(script, dbConnection, null, 300);
        }

        /// <summary>
        /// Scripts inside a transaction get 600 seconds, double the plain-connection limit.
        /// </summary>
        public virtual int ExecuteScript(string script, IDbTransaction dbTransaction)
        {
            return this.ExecuteNonQuery(script, dbTransaction, null, 600);
        }

        public DataTable GetData(string sql, IDbDataParameter[] parameters = null)
        {
            return this.GetData(sql, parameters, -1);
        }

        public DataSet GetDataSet(string sql, IDbDataParameter[] parameters = null)
        {
            return this.GetDataSet(sql, parameters, -1);
        }

        /// <summary>
        /// In private-vault mode with security support, the security provider's private cache ID
        /// wins; an empty answer falls through to the shared value stored in DatabaseInfo.
        /// </summary>
        public override string GetConnectionCacheID()
        {
            if (this.PrivateVaultMode && this.IsSecuritySupported)
            {
                var id = this.Security.GetPrivateConnectionCacheID();

                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }
            }

            // The alias keeps the result column name fixed whichever cache column CacheFieldName
            // selects; with no DatabaseInfo row the scalar is null and the method returns null.
            var sql = $"SELECT {this.CacheFieldName} AS ConnectionCacheID FROM {this.SQLTablePrefix}DatabaseInfo;";

            return this.ExecuteScalar<object>(sql)?.ToString();
        }

        /// <summary>
        /// Main load path: runs the combined query built by CreateGetConnectionsCommand, records
        /// the repository and cache version it returned, then decrypts and deserializes the rows.
        /// The result mixes decrypted connections with the placeholder entries for deleted rows
        /// that ReadConnections added first.
        /// </summary>
        public override Connection[] GetConnections()
        {
            using (DebugStopwatchManager.Create("Database.GetConnections"))
            {
                // The "none" repository never touches the database; it yields a single synthetic
                // root.
                if (this.RepositoryID == RepositoryManager.NoneRepositoryID.ToString())
                {
                    return new[] { RootConnectionManager.CreateNoneRootConnection() };
                }

                int deleteCount;
                List<Connection> result;
                byte[] cacheVersion;
                Entities.RepositoryEntity repository;

                List<DatabaseConnectionInformation> connectionInfos;

                // The reader is consumed and the connection closed before decryption, so the
                // database connection is not held during the CPU-bound deserialization work.
                using (var dbConnection = this.CreateDbConnection())
                {
                    if (dbConnection == null)
                    {
                        return new Connection[0];
                    }

                    this.OpenConnection(dbConnection);

                    using (var cmd = this.CreateGetConnectionsCommand(dbConnection))
                    {
                        using (DebugStopwatchManager.Create(FormatLogSQL(cmd), true, ProfilerLevel.Sql))
                        {
                            connectionInfos = this.ReadConnections(cmd, out result, out cacheVersion, out deleteCount, out repository);
                        }
                    }
                }

                // These two assignments are state for the next load: ConnectionCacheVersion feeds
                // InjectIntelligentCacheSql so the next query only fetches rows with a newer
                // Version.
                this.Repository = repository;
                this.ConnectionCacheVersion = cacheVersion;
                this.CheckEncryptionConfig();
                // Appends decrypted connections after the deleted-entry placeholders already in
                // result.
                this.DecryptAndDeserializeConnections(connectionInfos, result);

                // Runs before the infos are disposed; it only logs counts taken from result.
                this.LogGetConnectionsResult(deleteCount, result);
                connectionInfos.ForEach(i => i.Dispose());

                // A null repository while repositories are supported means the repository-exists
                // query found no row for the current RepositoryID, so the current vault is gone or
                // not visible. The list is refreshed and the user is either moved to the
                // alphabetically first vault or shown an error.
                if (this.Repository == null && this.Security.IsRepositorySupported)
                {
                    RepositoryManager.Refresh(true);

                    var idList = RepositoryManager.Repositories;

                    if (ArrayUtils.IsNullOrEmpty(idList))
                    {
                        // The repository-name slot of the message is filled with the fixed text
                        // "n/a".
                        var userName = "n/a";
                        UIManager.ShowErrorMessage(string.Format(MsgResources.UserXHasNotBeenGrantedAccessRightsToRepositoryYPleaseContactYourSystemAdministrator, SecurityManager.CurrentLoggedUserName, userName));
                    }
                    else
                    {
                        var repo = idList.OrderBy(r => r.Name).First();
                        this.DoChangeRepository(repo);
                    }

                    // Always thrown on this path, even after switching vaults, so the caller
                    // abandons the load it started with the stale vault; HandleCancelError
                    // recognizes this exception type.
                    throw new UserCancelConnectionException();
                }

                return (result != null) ? result.ToArray() : new Connection[0];
            }
        }

        /// <summary>
        /// Combines the database search across the given vaults with an in-memory filter of
        /// private-vault connections; both are skipped when multi-vault search is unsupported.
        /// </summary>
        public override Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters searchParameters)
        {
            if (!this.SupportMultiVaultSearch)
            {
                return new Connection[0];
            }

            var connections = new List<Connection>();

            connections.AddRange(GetMultiVaultConnections(vaultIDs, searchParameters));

            if (searchParameters.IncludePrivateVault)
            {
                connections.AddRange(this.GetPrivateConnections(searchParameters));
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Lists the connection types found in the given vaults. The vault IDs are joined into an
        /// OR chain, e.g. IDs A and B give "RepositoryID = 'A' OR RepositoryID = 'B'"; a null or
        /// empty array returns an empty result without querying.
        /// </summary>
        public override ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
        {
            if (!this.SupportMultiVaultSearch)
            {
                return new ConnectionType[0];
            }

            var extraEntry = string.Empty;
            if (vaultIDs != null && vaultIDs.Any())
            {
                foreach (var id in vaultIDs)
                {
                    if (string.IsNullOrWhiteSpace(extraEntry))
                    {
                        extraEntry = "RepositoryID = '" + id + "'";
                    }
                    else
                    {
                        extraEntry += " OR RepositoryID = '" + id + "'";
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(extraEntry))
            {
                return new ConnectionType[0];
            }

            // DISTINCT covers both type and subtype, but only ConnectionType is read, so a type
            // stored with two subtypes appears twice in the result.
            var sql = string.Format("SELECT DISTINCT c.ConnectionType, c.ConnectionSubType FROM {0}Connections c WHERE {1}", this.SQLTablePrefix, extraEntry);
            var data = this.GetData(sql);

            var result = new List<ConnectionType>();

            // A NULL ConnectionType reads as 0 through the GetIntField default.
            foreach (DataRow row in data.Rows)
            {
                var connectionType = (ConnectionType)DataRowHelper.GetIntField(row, "ConnectionType", 0);
                result.Add(connectionType);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the first table of the result set, the only one for a single SELECT.
        /// </summary>
        public DataTable GetData(string sql, IDbDataParameter[] parameters, int commandTimeout)
        {
            return this.GetDataSet(sql, parameters, commandTimeout)?.Tables[0];
        }

        /// <summary>
        /// Fill runs the command and builds one DataTable per result set; the connection is opened
        /// explicitly first so OpenConnection can mark the data source ready.
        /// </summary>
        public DataSet GetDataSet(string sql, IDbDataParameter[] parameters, int commandTimeout)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection())
                {
                    this.OpenConnection(connection);

                    using (var command = this.CreateDbCommand(sql, connection, parameters, commandTimeout))
                    {
                        var adapter = this.CreateDbDataAdapter(command);
                        var dataSet = new DataSet();

                        adapter.Fill(dataSet);
                        return dataSet;
                    }
                }
            }
        }

        /// <summary>
        /// Queries an arbitrary connection string without calling OpenConnection, so IsReady is not
        /// touched; DataAdapter.Fill opens and closes the still-closed connection by itself.
        /// </summary>
        public DataTable GetData(string sql, IDbDataParameter[] parameters, string connectionString)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection(connectionString))
                {
                    using (var command = this.CreateDbCommand(sql, connection, parameters))
                    {
                        var adapter = this.CreateDbDataAdapter(command);
                        var dataSet = new DataSet();

                        adapter.Fill(dataSet);
                        return dataSet.Tables[0];
                    }
                }
            }
        }

        public DataTable GetData(string sql, IDbDataParameter[] parameters, IDbConnection dbConnection)
        {
            return this.GetDataSet(sql, parameters, dbConnection)?.Tables[0];
        }

        /// <summary>
        /// Uses the caller's connection as is; a null connection returns null, which the GetData
        /// wrapper passes on through its null-conditional.
        /// </summary>
        public DataSet GetDataSet(string sql, IDbDataParameter[] parameters, IDbConnection dbConnection)
        {
            if (dbConnection == null)
            {
                return null;
            }

            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var command = this.CreateDbCommand(sql, dbConnection, parameters))
                {
                    var adapter = this.CreateDbDataAdapter(command);
                    var dataSet = new DataSet();

                    adapter.Fill(dataSet);
                    return dataSet;
                }
            }
        }

        /// <summary>
        /// A null transaction falls back to the self-contained GetData overload on a fresh
        /// connection.
        /// </summary>
        public DataTable GetData(string sql, IDbDataParameter[] parameters, IDbTransaction dbTransaction)
        {
            if (dbTransaction == null)
            {
                return this.GetData(sql, parameters);
            }

            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var command = this.CreateDbCommand(sql, dbTransaction, parameters))
                {
                    var adapter = this.CreateDbDataAdapter(command);
                    var dataSet = new DataSet();

                    adapter.Fill(dataSet);
                    return dataSet.Tables[0];
                }
            }
        }

        /// <summary>
        /// Reads every history row; without an ORDER BY the order is whatever the server returns.
        /// </summary>
        public override DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            var sql = @"SELECT ID, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, Data, EventProcessed FROM " + this.SQLTablePrefix + @"DataSourceSettingHistory";
            var dataTable = this.GetData(sql);

            dataTable.TableName = "DataSourceSettingHistory";
            var result = new List<DataSourceSettingHistoryEntity>();

            foreach (DataRow row in dataTable.Rows)
            {
                var settingHistory = new DataSourceSettingHistoryEntity();
                settingHistory.ID = DataRowHelper.GetIntField(row, "ID", 0);
                settingHistory.ModifiedDate = DataRowHelper.GetDateTimeField(row, "ModifiedDate");
                settingHistory.ModifiedUserName = DataRowHelper.GetStringField(row, "ModifiedUserName");
                settingHistory.ModifiedLoggedUserName = DataRowHelper.GetStringField(row, "ModifiedLoggedUserName");
                settingHistory.Data = DataRowHelper.GetStringField(row, "Data");
                settingHistory.EventProcessed = DataRowHelper.GetBoolField(row, "EventProcessed", false);
                result.Add(settingHistory);
            }

            return result.ToArray();
        }

        public override AccessRequestEntity GetAccessRequest(Guid id)
        {
            IDbDataParameter[] parameters =
            {
                CreateParameter("@ID", GetGuidValue(id))
            };

            // String.Format only inserts the table prefix; the ID goes in as a parameter.
            var query = String.Format(@"SELECT * FROM {0}AccessRequest WHERE ID = ?", SQLTablePrefix);
            return LogConverterHelper.ToAccessRequestEntities(this.GetData(query, parameters))?[0];
        }

        public override AccessRequestEntity[] GetAccessRequests()
        {
            var query = String.Format(@"SELECT * FROM {0}AccessRequest", SQLTablePrefix);
            return LogConverterHelper.ToAccessRequestEntities(this.GetData(query));
        }

        /// <summary>
        /// Inserts a new request with a freshly generated ID and Locked set to 0; enums are stored
        /// as their integer values. The twelve parameters are listed in the same order as the
        /// twelve columns because PrepareDbCommand binds the '?' markers by position.
        /// </summary>
        public override void CreateAccessRequest(AccessRequestEntity accessRequest)
        {
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@ID", this.GetGuidValue(Guid.NewGuid())),
                this.CreateParameter("@ConnectionID", this.GetGuidValue(accessRequest.ConnectionID)),
                this.CreateParameter("@RequestedAction", (int)accessRequest.RequestedAction),
                this.CreateParameter("@RequestMessage", accessRequest.RequestMessage),
                this.CreateParameter("@RequestedDate", accessRequest.RequestedDate),
                this.CreateParameter("@RequestedExpirationDate", accessRequest.RequestedExpirationDate),
                this.CreateParameter("@RequestedUserID", this.GetGuidValue(accessRequest.RequestedUserID)),
                this.CreateParameter("@RequestedUserName", accessRequest.RequestedUserName),
                this.CreateParameter("@RequestedLoggedUserName", accessRequest.RequestedLoggedUserName),
                this.CreateParameter("@RequestedToID", accessRequest.RequestedToID),
                this.CreateParameter("@Status", (int)accessRequest.Status),
                this.CreateParameter("@Locked", 0),
            };

            // Any column added here needs its parameter inserted at the same position in the array
            // above.
            var query = String.Format(@"INSERT INTO {0}AccessRequest (ID, ConnectionID, RequestedAction, RequestMessage, RequestedDate, RequestedExpirationDate, RequestedUserID, RequestedUserName, RequestedLoggedUserName, RequestedToID, Status, Locked) values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", SQLTablePrefix);

            this.ExecuteNonQuery(query, parameters);
        }

        public override void ApproveAccessRequest(Guid id, string message, string authorizedUserName, DateTime? expirationDate)
        {
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@Status", (int)AccessRequestStatus.Approved),
                this.CreateParameter("@AuthorizationDate", DateTime.UtcNow),
                this.CreateParameter("@AuthorizationMessage", message),
                this.CreateParameter("@AuthorizationExpirationDate", expirationDate),
                this.CreateParameter("@AuthorizedUserID", this.GetGuidValue(SecurityManager.UserInfoID)),
                this.CreateParameter("@AuthorizedUserName", authorizedUserName),
                this.CreateParameter("@AuthorizedLoggedUserName", SecurityManager.CurrentLoggedUserName),
                this.CreateParameter("@ID", this.GetGuidValue(id)),
            };

            var query = String.Format(@"UPDATE {0}AccessRequest SET Status = ?, AuthorizationDate = ?, AuthorizationMessage = ?, AuthorizationExpirationDate = ?, AuthorizedUserID = ?, AuthorizedUserName = ?, AuthorizedLoggedUserName = ? WHERE ID = ?", SQLTablePrefix);

            this.ExecuteNonQuery(query, parameters);
        }

        /// <summary>
        /// Same as approval except that the status is Denied and no expiration date is written, so
        /// that column keeps its earlier value.
        /// </summary>
        public override void DenyAccessRequest(Guid id, string message, string authorizedUserName)
        {
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@Status", (int)AccessRequestStatus.Denied),
                this.CreateParameter("@AuthorizationDate", DateTime.UtcNow),
                this.CreateParameter("@AuthorizationMessage", message),
                this.CreateParameter("@AuthorizedUserID", this.GetGuidValue(SecurityManager.UserInfoID)),
                this.CreateParameter("@AuthorizedUserName", authorizedUserName),
                this.CreateParameter("@AuthorizedLoggedUserName", SecurityManager.CurrentLoggedUserName),
                this.CreateParameter("@ID", this.GetGuidValue(id)),
            };

            var query = String.Format(@"UPDATE {0}AccessRequest SET Status = ?, AuthorizationDate = ?, AuthorizationMessage = ?, AuthorizedUserID = ?, AuthorizedUserName = ?, AuthorizedLoggedUserName = ? WHERE ID = ?", SQLTablePrefix);

            this.ExecuteNonQuery(query, parameters);
        }

        /// <summary>
        /// Only the status column changes; lock and authorization fields are left as they are.
        /// </summary>
        public override void UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
        {
            var query = @"UPDATE {0}AccessRequest SET Status = ? WHERE ID = ?";
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@Status", (int)status),
                this.CreateParameter("@ID", this.GetGuidValue(id)),
            };

            this.ExecuteNonQuery(String.Format(query, this.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Marks the request as locked by the current user's info ID; nothing here checks whether
        /// another user already holds the lock.
        /// </summary>
        public override void LockAccessRequest(Guid id)
        {
            var query = @"UPDATE {0}AccessRequest SET Locked = ?, LockedByID = ? WHERE ID = ?";
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@Locked", 1),
                this.CreateParameter("@LockedByID", this.GetGuidValue(SecurityManager.UserInfoID)),
                this.CreateParameter("@ID", this.GetGuidValue(id)),
            };

            this.ExecuteNonQuery(String.Format(query, this.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Clears both the flag and the owner, whoever held the lock.
        /// </summary>
        public override void UnlockAccessRequest(Guid id)
        {
            var query = @"UPDATE {0}AccessRequest SET Locked = ?, LockedByID = ? WHERE ID = ?";
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@Locked", 0),
                this.CreateParameter("@LockedByID", DBNull.Value),
                this.CreateParameter("@ID", this.GetGuidValue(id)),
            };

            this.ExecuteNonQuery(String.Format(query, this.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Returns the stored settings text, or an empty string unless exactly one row matches; a
        /// NULL Data cell also comes back as an empty string because DBNull.ToString() is empty.
        /// </summary>
        public override string GetDataSourceSettingHistoryData(int historyId)
        {
            string sql = @"SELECT Data FROM " + this.SQLTablePrefix + @"DataSourceSettingHistory WHERE ID = @ID";

            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@ID", historyId)
            };

            var tbl = this.GetData(sql, parameters);

            if (tbl.Rows.Count != 1)
            {
                return string.Empty;
            }

            // The first column is Data, the only column selected.
            return tbl.Rows[0][0].ToString();
        }

        public override DataSourceSettings GetDataSourceSettings()
        {
            return this.GetDataSourceSettings(null);
        }

        /// <summary>
        /// Collects the first column of every row as strings, skipping NULL and empty values;
        /// GetString requires the column to be a string type.
        /// </summary>
        public string[] GetDataStrings(string sql, IDbDataParameter[] parameters)
        {
            using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Sql))
            {
                using (var connection = this.CreateDbConnection())
                {
                    this.OpenConnection(connection);

                    using (var command = this.CreateDbCommand(sql, connection, parameters))
                    {
                        var data = new List<string>();
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                if (!dataReader.IsDBNull(0))
                                {
                                    var value = dataReader.GetString(0);
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        data.Add(value);
                                    }
                                }
                            }
                        }

                        return data.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Without repository support, every connection row is returned unfiltered.
        /// </summary>
        public override DataTable GetDiagnosticDataRAW()
        {
            if (this.Security == null || !this.Security.IsRepositorySupported)
            {
                return this.GetData($"SELECT * FROM {this.SQLTablePrefix}Connections;");
            }

            var repositoryId = string.IsNullOrWhiteSpace(this.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : this.RepositoryID;
            var repositoryIdParameter = this.CreateParameter("@RepositoryID", repositoryId);
            var defaultRepositoryIdParameter = this.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString());
            IDbDataParameter[] parameters = { repositoryIdParameter, defaultRepositoryIdParameter };
            // Rows with a NULL RepositoryID count as the default repository, e.g. with an
            // SQLIsNullSyntax of "ISNULL" the clause reads "ISNULL(RepositoryID,
            // @DefaultRepositoryID) = @RepositoryID".
            return this.GetData($"SELECT * FROM {this.SQLTablePrefix}Connections WHERE {this.SQLIsNullSyntax}({"RepositoryID"}, {"@DefaultRepositoryID"}) = @{ "RepositoryID"};", parameters);
        }

        /// <summary>
        /// Normalizes an ID into something a parameter can carry: a Guid (including a boxed Guid?
        /// with a value) passes through and a GUID string is parsed. Null, blank, unparsable or
        /// other types give defaultValue, or DBNull when none is given, e.g. "abc" with default D
        /// yields D.
        /// </summary>
        public virtual object GetGuidValue(object id, object defaultValue = null)
        {
            if (id == null)
            {
                return defaultValue ?? DBNull.Value;
            }

            // A nullable Guid with no value boxes to null and is handled by the first check, so it
            // never reaches this point.
            if (id is Guid)
            {
                return id;
            }

            // Only strings are parsed; an int or any other type falls through to the default.
            if (id is string str)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return defaultValue ?? DBNull.Value;
                }

                if (Guid.TryParse(str, out var guid))
                {
                    return guid;
                }
            }

            return defaultValue ?? DBNull.Value;
        }

        public virtual string GetSchemaXml()
        {
            return null;
        }

        /// <summary>
        /// Returns the highest row version in Connections and in ConnectionHistory as two byte
        /// arrays, in that order. With repository support both subqueries get the same filter
        /// through the {1} slot.
        /// </summary>
        public override byte[][] GetServerVersions()
        {
            var query = "select (select max(version) from {0}Connections{1}), (select max(version) from {0}ConnectionHistory{1})";
            var parameters = new IDbDataParameter[] { };
            if (this.Security.IsRepositorySupported)
            {
                // Uses named parameters, so PrepareDbCommand leaves the SQL as is; the same two
                // parameters serve both subqueries.
                var whereClause = $" where {this.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID";
                parameters = new[]
                {
                    this.CreateParameter("@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)),
                    this.CreateParameter("@RepositoryID", this.GetGuidValue(this.RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID)),
                };
                query = string.Format(query, this.SQLTablePrefix, whereClause);
            }
            else
            {
                query = string.Format(query, this.SQLTablePrefix, string.Empty);
            }

            var table = this.GetData(query, parameters);

            // Any shape other than two columns and at least one row yields null rather than
            // throwing.
            if (table.Columns.Count != 2)
            {
                return null;
            }

            if (table.Rows.Count <= 0)
            {
                return null;
            }

            var row = table.Rows[0];
            return new List<byte[]>
            {
                this.ConvertVersionToBytes(row[0]),
                this.ConvertVersionToBytes(row[1])
            }.ToArray();
        }

        /// <summary>
        /// Returns a roaming setting only when its stored CacheID differs from cacheId, so a caller
        /// that already holds the current cache ID gets null. Offline mode always returns null.
        /// </summary>
        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                // The CacheID != ? test acts as a "changed since" check on the server side.
                var sql = @"select Setting from {0}UserRoamingSettings where UserID = ? AND SettingType = ? AND CacheID != ?";

                var parameters = new List<IDbDataParameter>();

                // A missing cacheId is replaced by a new random GUID, which can never match the
                // stored one, so the setting is always returned.
                if (string.IsNullOrEmpty(cacheId))
                {
                    cacheId = Guid.NewGuid().ToString();
                }

                parameters.Add(this.CreateParameter("@UserID", this.GetGuidValue(SecurityManager.UserInfoID)));
                parameters.Add(this.CreateParameter("@SettingType", (int)settingType));
                parameters.Add(this.CreateParameter("@CacheID", cacheId));

                return this.ExecuteScalar<string>(string.Format(sql, this.SQLTablePrefix), parameters.ToArray());
            }
        }

        public bool HandleCancelError(Exception ex)
        {
            return ErrorManager.IsException<UserCancelConnectionException>(ex);
        }

        /// <summary>
        /// Decides whether cached security data must be reloaded. It returns true whenever
        /// read-only offline use is not allowed, when no cache ID can be established, when the
        /// database cache ID differs (case-insensitively), or when the offline cache belongs to
        /// another user. It returns false only when all of those checks pass.
        /// </summary>
        public override bool HasSecurityChanged()
        {
            if (!OfflineManager.AllowOffline(this, OfflineMode.ReadOnly))
            {
                return true;
            }

            // With no in-memory cache ID, the offline engine's ID and version are adopted, but
            // only if that cache exists, has a non-empty ID and has not expired.
            if (string.IsNullOrEmpty(this.ConnectionCacheID))
            {
                if (this.OfflineEngine == null)
                {
                    return true;
                }

                if (this.OfflineEngine.CacheID == Guid.Empty)
                {
                    return true;
                }

                if (this.OfflineEngine.IsExpired)
                {
                    return true;
                }

                this.ConnectionCacheID = this.OfflineEngine.CacheID.ToString();
                this.ConnectionCacheVersion = this.OfflineEngine.Version;
            }

            if (string.IsNullOrEmpty(this.ConnectionCacheID))
            {
                return true;
            }

            // Queries the database, so this check costs a round trip unless an earlier check
            // already returned true.
            var cacheFromDatabase = this.GetConnectionCacheID();

            if (!StringUtils.AreCaseInsensitiveEquals(this.ConnectionCacheID, cacheFromDatabase))
            {
                return true;
            }

            // A different user than the one recorded in the offline cache wipes that cache's
            // credentials and forces a reload.
            var previousUser = this.CurrentLoggedUserName;

            if (this.OfflineEngine != null && !string.IsNullOrEmpty(previousUser))
            {
                var security = this.OfflineEngine.SecurityInfoObject;
                if (security != null && !StringUtils.AreCaseInsensitiveEquals(previousUser, security.OfflineUser))
                {
                    security.OfflineHash = null;
                    security.OfflineUser = null;
                    security.OfflineUserEntity = null;
                    this.OfflineEngine.SecurityInfoObject = security;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With caching on, the session counts as changed whenever the database's max row version
        /// differs from the locally held version; without caching the base rule applies.
        /// </summary>
        public override bool HasSessionChanged()
        {
            if (this.CachingEnabled)
            {
                var version = this.GetMaxSessionVersion();
                return !this.VersionEqual(version);
            }

            return base.HasSessionChanged();
        }

        public void HideWaitProgress()
        {
            UIManager.HideWaitProgress();
        }

        /// <summary>
        /// The silent flag only switches the text between the initializing message and the
        /// upgrading message.
        /// </summary>
        public void ShowWaitProgress(bool silent)
        {
            WaitProgressManager.ShowWaitProgress(silent ? MsgResources.InitializingDataSource : MsgResources.UpgradingDatabase, 500);
        }

        public void ShowUpgradeError(Exception ex, DatabaseUpgradeAction action)
        {
            UIService.ShowValidationMessage(MsgResources.ADatabaseUpgradeIsRequiredConnectTo + ex.Message);
        }

        /// <summary>
        /// The "target version" line shows the upgrader's UpgradeActionCount.
        /// </summary>
        public bool UpgradeConfirmationPrompt()
        {
            var message = string.Format("{0}\n\n{1}: {2}\n{3}: {4}\n{5}: {6}",
                UIResources.lblDatabaseUpgradeRequired,
                UIResources.lblDataSourceName, this.Name,
                UIResources.lblCurrentVersion, this.DatabaseVersion,
                UIResources.lblTargetVersion, this.Upgrader.UpgradeActionCount);

            return UIService.ShowConfirmationMessage(message, false, MessageBoxIcon.Question);
        }

        public bool IsControlKeyPressed => UIService.ControlPressed;

        public void LogDebug(Exception ex)
        {
            LogManager.LogDebug(ex);
        }

        public void LogDebug(string message)
        {
            LogManager.LogDebug(message);
        }

        public void LogInfo(string message)
        {
            LogManager.LogInfo(message);
        }

        public void LogSilentError(string message)
        {
            LogManager.LogSilentError(message);
        }

        public void LogSilentError(Exception ex)
        {
            LogManager.LogSilentError(ex);
        }

        /// <summary>
        /// After the base check, this stays dirty if it already was. Otherwise it is marked dirty
        /// and cleared again only when OriginalCompare returns false for all three of DB login user
        /// name, password and advanced parameters.
        /// </summary>
        public override void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            base.OfflineCacheDirty(original);

            if (this.IsOfflineCacheDirty)
            {
                return;
            }

            var ads = original as DatabaseConnectionDataSource;

            if (ads == null)
            {
                return;
            }

            // Set before the comparisons so each early return leaves the flag set.
            this.IsOfflineCacheDirty = true;

            if (OriginalCompare(ads.DBLoginUserName, this.DBLoginUserName))
            {
                return;
            }

            if (OriginalCompare(ads.DBLoginPassword, this.DBLoginPassword))
            {
                return;
            }

            if (OriginalCompare(ads.AdvancedParameters, this.AdvancedParameters))
            {
                return;
            }

            this.IsOfflineCacheDirty = false;
        }

        /// <summary>
        /// Opens only a closed connection, so an already open connection passed back in is reused.
        /// IsReady becomes true only after a successful open; an exception from Open propagates and
        /// leaves IsReady unchanged, and a null connection returns silently.
        /// </summary>
        public virtual void OpenConnection(IDbConnection dbConnection)
        {
            if (dbConnection == null)
            {
                return;
            }

            // Only the Closed state is opened; an already open connection is reused as is.
            if (dbConnection.State == ConnectionState.Closed)
            {
                dbConnection.Open();
            }

            this.IsReady = true;
        }

        public virtual void PrepareDbCommand(IDbCommand dbCommand)
        {
            var commandText = dbCommand.CommandText;

            foreach (IDbDataParameter parameter in dbCommand.Parameters)
            {
                // A parameter left over after all '?' are used finds nothing to replace and has to
                // be referenced by name in the SQL, as the repository-move script in
                // UpdateConnection does with @DefaultRepositoryID.
                commandText = commandText.ReplaceFirst("?", parameter.ParameterName);
            }

            dbCommand.CommandText = commandText;

            // The configured CommandTimeout only raises the timeout; zero (the auto-property's
            // starting value) or a smaller value leaves the command's own timeout.
            if (this.CommandTimeout > 0 && this.CommandTimeout > dbCommand.CommandTimeout)
            {
                dbCommand.CommandTimeout = this.CommandTimeout;
            }
        }

        /// <summary>
        /// Rewrites the given connections and, when supported, the data-source settings in one
        /// transaction; any failure rolls back both, shows the exception and returns false.
        /// </summary>
        public override bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                if (dbConnection == null)
                {
                    return false;
                }

                this.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        this.SaveConnections(connections, dbTransaction, this.Engine.SecurityProvider);

                        if (dataSourceSettings != null && this.SupportStoredDataSourceSettings)
                        {
                            this.SaveDataSourceSettings(dataSourceSettings, dbTransaction);
                        }

                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        this.Rollback(dbTransaction);
                        UIManager.ShowErrorMessage(ex.ToString());
                        return false;
                    }
                }
            }
        }

        public virtual void ResetCacheIDSQL()
        {
        }

        public virtual void ResetConnectionHistorySQL()
        {
        }

        /// <summary>
        /// Clears the in-memory credentials and cache ID, drops the session state for this data
        /// source ID and logs off. With ConnectionCacheID empty, HasSecurityChanged must fall back
        /// to the offline engine or report a change.
        /// </summary>
        public override void ResetCredentialCache()
        {
            this.ConnectionPassword = StringUtils.EmptySecureString;
            this.ConnectionUserName = string.Empty;
            this.ConnectionDomain = string.Empty;

            // Clearing the cache ID must come before logoff so nothing keeps comparing against the
            // old ID.
            this.ConnectionCacheID = string.Empty;
            DataSourceManager.RemoveSessionState(this.ID.ToString());
            DataSourceAuthenticationManager.Logoff(this);
        }

        /// <summary>
        /// Best-effort rollback: a null transaction is ignored and any exception, for example from
        /// an already completed transaction or a broken connection, is swallowed so the caller's
        /// own error handling proceeds.
        /// </summary>
        public void Rollback(IDbTransaction dbTransaction)
        {
            try
            {
                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves one connection in its own transaction. It returns true when an existing row was
        /// updated and false when a new row was inserted, as reported by SaveConnections. It
        /// returns null for a null connection, an empty connection string or any failure, and
        /// failures are rolled back, logged and shown.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (DebugStopwatchManager.Create("Database.SaveConnection"))
            {
                if (connection == null)
                {
                    return null;
                }

                using (var dbConnection = this.CreateDbConnection())
                {
                    if (dbConnection == null)
                    {
                        return null;
                    }

                    this.OpenConnection(dbConnection);

                    using (var dbTransaction = dbConnection.BeginTransaction())
                    {
                        try
                        {
                            // An array of one lets the single save share the duplicate-root
                            // detection and AfterSaveConnections hook of the batch path.
                            var result = this.SaveConnections(new[] { connection }, dbTransaction, this.Engine.SecurityProvider);
                            dbTransaction.Commit();
                            return result;
                        }
                        catch (Exception ex)
                        {
                            this.Rollback(dbTransaction);
                            LogManager.LogError(ex);
                            UIManager.ShowMessage(ex.ToString());
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves per-user connection overrides; when the current user has no user record yet, one
        /// is created and security reloaded first. If creating the record fails, nothing is saved.
        /// </summary>
        public override void SaveConnectionOverrides(string content)
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                if (!this.Security.CreateInternalUserInfo())
                {
                    return;
                }

                SecurityManager.LoadSecurity(this);
                // The content is also handed to ConnectionOverrideManager before the database
                // write.
                ConnectionOverrideManager.ConnectionUserOverridesSaverString = content;
            }

            this.UpdateUserOverrides(content);
        }

        /// <summary>
        /// Saves a batch in one transaction; on success ConnectionsResult marks every connection as
        /// saved. On failure it rolls back, logs, shows the error and returns false, and
        /// ConnectionsResult is left unchanged.
        /// </summary>
        public override bool SaveConnections(Connection[] connections)
        {
            if (connections == null)
            {
                return false;
            }

            using (var dbConnection = this.CreateDbConnection())
            {
                if (dbConnection == null)
                {
                    return false;
                }

                this.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        this.SaveConnections(connections, dbTransaction, this.Engine.SecurityProvider);
                        dbTransaction.Commit();
                        // Set only after the commit, so it never reports rows that were rolled
                        // back.
                        this.ConnectionsResult = connections.Select(c => Tuple.Create(c, true)).ToList();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        this.Rollback(dbTransaction);
                        LogManager.LogError(ex);
                        UIManager.ShowMessage(ex.ToString());
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Core save routine running inside the caller's transaction. Each connection is checked
        /// for an existing row, root connections are checked for duplicates, then the row is
        /// updated or inserted. The return value is true if at least one connection already
        /// existed, e.g. [existing A, new B] updates A, inserts B and returns true.
        /// </summary>
        public bool SaveConnections(IEnumerable<Connection> connections, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID = null)
        {
            var updated = false;
            var connectionList = connections.ToList();

            foreach (var connection in connectionList)
            {
                // The existence check runs in the same transaction, so rows inserted earlier in
                // this batch are already visible to it.
                var exists = this.ConnectionExists(connection.ID, dbTransaction);

                // Root handling comes before the write so a duplicate root is rejected or cleaned
                // up before this root is stored.
                if (connection.ConnectionType == ConnectionType.Root)
                {
                    this.DetectExtraRootConnection(connection, dbTransaction, repositoryID, exists);
                }

                if (exists)
                {
                    this.UpdateConnection(connection, dbTransaction, provider, repositoryID);
                }
                else
                {
                    this.InsertConnection(connection, dbTransaction, provider, repositoryID);
                }

                // OR-accumulates, so a single update anywhere in the batch makes the result true.
                updated |= exists;
            }

            // The hook runs inside the transaction before the caller commits, so its writes commit
            // or roll back with the connections; the list was materialized once so the hook sees
            // exactly the saved items.
            this.AfterSaveConnections(connectionList, dbTransaction);
            return updated;
        }

        /// <summary>
        /// Stores the serialized settings in DatabaseInfo inside the caller's transaction; the
        /// UPDATE has no WHERE clause and so writes every DatabaseInfo row.
        /// </summary>
        public virtual void SaveDataSourceSettings(DataSourceSettings dataSourceSettings, IDbTransaction dbTransaction)
        {
            var parameters = new List<IDbDataParameter>();
            parameters.Add(this.CreateParameter("@Settings", SerializationManager.SaveObjectToString(dataSourceSettings)));

            // Without history support only the Settings column is written and the cache IDs stay
            // as they are.
            if (!DataSourceManager.AllowDataSourceSettingsHistory)
            {
                this.ExecuteNonQuery(string.Format("update {0}DatabaseInfo set Settings=?", this.SQLTablePrefix), dbTransaction, parameters.ToArray());
                return;
            }

            parameters.Add(this.CreateParameter("@DataSourceSettingModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
            parameters.Add(this.CreateParameter("@DataSourceSettingModifiedUserName", ToDBString(SecurityManager.CurrentWindowsUserName)));

            // Both cache IDs are regenerated with the dialect's GUID function so every client
            // comparing cache IDs sees the settings change; the three '?' take Settings, logged
            // user name and Windows user name, in that order.
            var sql = @"update {0}DatabaseInfo
set Settings = ?
    ,DataSourceSettingModifiedLoggedUserName = ?
    ,DataSourceSettingModifiedUserName = ?
    ,ConnectionCacheID = {1}
    ,IntelligentCacheID = {1}";

            this.ExecuteNonQuery(string.Format(sql, this.SQLTablePrefix, this.SQLNewGuid), dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Same save against an explicit connection string with its own transaction; errors are
        /// rolled back and shown, not thrown.
        /// </summary>
        public void SaveDataSourceSettings(DataSourceSettings dataSourceSettings, string connectionString)
        {
            using (var dbConnection = this.CreateDbConnection(connectionString))
            {
                if (dbConnection == null)
                {
                    return;
                }

                this.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        this.SaveDataSourceSettings(dataSourceSettings, dbTransaction);
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.Rollback(dbTransaction);
                        UIManager.ShowMessage(ex.ToString());
                    }
                }
            }
        }

        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                if (dbConnection == null)
                {
                    return;
                }

                this.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        this.SaveDataSourceSettings(dataSourceSettings, dbTransaction);
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.Rollback(dbTransaction);
                        UIManager.ShowMessage(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Stores one roaming setting for the current user. Offline mode and users without an info
        /// ID do nothing, empty data deletes the row, and otherwise the row is updated or inserted.
        /// </summary>
        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            if (OfflineManager.IsOffline)
            {
                return;
            }

            // A missing user info ID becomes Guid.Empty through GetValueOrDefault and is rejected
            // by the next check.
            var userID = SecurityManager.UserInfoID.GetValueOrDefault();
            if (userID == Guid.Empty)
            {
                return;
            }

            // Empty data deletes the setting rather than storing an empty value.
            if (string.IsNullOrEmpty(data))
            {
                this.DeleteUserRoamingSettings(userID, settingType);
                return;
            }

            if (string.IsNullOrEmpty(cacheId))
            {
                cacheId = Guid.NewGuid().ToString();
            }

            // The existence check and the following write each open their own connection.
            if (this.ExistsUserRoamingSettings(settingType))
            {
                this.UpdateUserRoamingSettings(settingType, cacheId, data, userID);
                return;
            }

            this.InsertRoamingSettings(settingType, cacheId, data, userID);
        }

        /// <summary>
        /// Collects the schema (null in this base class) under a wait cursor and sends it; a
        /// success message appears only when the send reports success. Any exception is logged
        /// silently and shown with its message.
        /// </summary>
        public void SendSchemaToSupport(string body = null)
        {
            try
            {
                string schema;
                using (new WaitCursor())
                {
                    schema = this.GetSchemaXml();
                }

                if (RDMOManager.SendSchemaMessage(schema, body))
                {
                    UIManager.ShowMessage(MsgResources.YourDatabaseSchemaWasSentToUsForAnalysisThankYou);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                UIManager.ShowErrorMessage(string.Format(MsgResources.SchemaDumpFailedWithErrorXXY, Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// XmlSerializer's ShouldSerialize convention: empty values are left out of the serialized
        /// data source.
        /// </summary>
        public virtual bool ShouldSerializeDBLoginUserName()
        {
            return !string.IsNullOrEmpty(this.DBLoginUserName);
        }

        public virtual bool ShouldSerializeSafeDBLoginPassword()
        {
            return !string.IsNullOrEmpty(this.SafeDBLoginPassword);
        }

        /// <summary>
        /// Splits a connection string on ';' outside single or double quotes, keeping the quotes,
        /// e.g. "Server=a;Password='x;y';" gives ["Server=a", "Password='x;y'"]. A segment is only
        /// emitted when a ';' ends it, so text after the last ';' is dropped;
        /// InjectAdvancedSettings appends a trailing ';' first for that reason.
        /// </summary>
        public string[] SplitConnectionString(string connectionString)
        {
            var parts = new List<string>();
            var inQuotes = false;
            var quoteChar = ' ';
            var current = new List<char>();

            foreach (var ch in connectionString)
            {
                // Opening a quote records its character, so a quote of the other kind inside it is
                // treated as plain text.
                if (!inQuotes && (ch == '\'' || ch == '"'))
                {
                    quoteChar = ch;
                    current.Add(ch);
                    inQuotes = true;
                    continue;
                }

                // Only the same quote character closes the quoted section.
                if (inQuotes && ch == quoteChar)
                {
                    quoteChar = ' ';
                    inQuotes = false;
                    current.Add(ch);
                }
                else if (!inQuotes && ch == ';')
                {
                    parts.Add(new string(current.ToArray()));
                    current.Clear();
                }
                else
                {
                    current.Add(ch);
                }
            }

            // Empty segments, e.g. from ";;", are kept as empty strings; InjectAdvancedSettings
            // drops them when it keeps only parts containing '='.
            return parts.ToArray();
        }

        /// <summary>
        /// Builds a dialect date expression, e.g. ("day", -7, "GETUTCDATE()") gives "dateadd(day,
        /// -7, GETUTCDATE())".
        /// </summary>
        public virtual string SQLGetDateAdd(string datepart, int number, string dateString)
        {
            return $"dateadd({datepart}, {number}, {dateString})";
        }

        public virtual string TestConnection(string connectionString = null)
        {
            return null;
        }

        public bool ValidateDatabase(Action<string> logInfo)
        {
            return this.ValidateDatabase(logInfo, null, false);
        }

        public virtual bool ValidateDatabase(Action<string> logInfo, IWindow parentWindow, bool showUpgrade)
        {
            return true;
        }

        /// <summary>
        /// Prepares text for a parameter: null becomes DBNull, a maxLength of 0 or less means no
        /// limit, and longer text is cut to maxLength, e.g. 300 characters with a limit of 256
        /// keeps the first 256.
        /// </summary>
        internal static object ToDBString(string value, int maxLength = 0)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            if (maxLength <= 0)
            {
                return value;
            }

            // Text exactly maxLength long is returned whole; Substring would give the same result.
            if (value.Length < maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength);
        }

        internal virtual void AfterSaveConnections(IEnumerable<Connection> connections, IDbTransaction dbTransaction)
        {
        }

        /// <summary>
        /// Reads every connection of one repository inside the caller's transaction, with no
        /// cache-version or deleted-row filtering, then decrypts and deserializes them.
        /// </summary>
        internal Connection[] GetAllRepositoryEntries(Guid repositoryID, IDbTransaction transaction)
        {
            using (DebugStopwatchManager.Create("Database.GetConnections"))
            {
                var result = new List<Connection>();

                var connectionInfos = new List<DatabaseConnectionInformation>();

                // The command is built on the transaction's connection and then enlisted
                // explicitly, because CreateGetAllRepositoryEntriesCommand has no transaction
                // parameter.
                using (var cmd = this.CreateGetAllRepositoryEntriesCommand(transaction.Connection, repositoryID))
                {
                    cmd.Transaction = transaction;
                    using (DebugStopwatchManager.Create(FormatLogSQL(cmd.CommandText), true, ProfilerLevel.Sql))
                    {
                        using (var dataReader = cmd.ExecuteReader())
                        {
                            this.ReadConnections(dataReader, connectionInfos);
                        }
                    }
                }

                this.DecryptAndDeserializeConnections(connectionInfos, result);

                foreach (var connectionInfo in connectionInfos)
                {
                    connectionInfo.Dispose();
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Data sources without stored settings get fresh settings with the no-security provider.
        /// Otherwise the DatabaseInfo row is read, inside the transaction when one is given, and
        /// parsed by ProcessDataSourceSettings.
        /// </summary>
        internal virtual DataSourceSettings GetDataSourceSettings(IDbTransaction dbTransaction)
        {
            if (!this.SupportStoredDataSourceSettings)
            {
                return new DataSourceSettings
                {
                    SecurityProviderName = NoSecurityProvider.ProviderName
                };
            }

            string sql = "SELECT * FROM " + this.SQLTablePrefix + "DatabaseInfo";

            var dataTable = this.GetData(sql, null, dbTransaction);

            return this.ProcessDataSourceSettings(dataTable);
        }

        internal virtual string GetProcessUnableToSaveUserInfoMesage(Exception exception)
        {
            return MsgResources.UnableToSaveTheUserInTheDatabaseCrLfCrLf;
        }

        /// <summary>
        /// Hook for subclasses to switch database or add a timeout; the base returns the string
        /// unchanged.
        /// </summary>
        internal virtual string InjectConnectionString(string connectionString, string database = null, int? timeout = null)
        {
            return connectionString;
        }

        /// <summary>
        /// Both hooks return one space so they can be spliced into SQL without changing its
        /// meaning; dialects override one or the other.
        /// </summary>
        internal virtual string SQLLimit(int count = 1)
        {
            return " ";
        }

        internal virtual string SQLTop(int count = 1)
        {
            return " ";
        }

        /// <summary>
        /// Adds the given instances as they are; SqlClient rejects a SqlParameter that already
        /// belongs to another command's collection, which is why every method here builds fresh
        /// parameters per call.
        /// </summary>
        protected static void AddParameters(IDbCommand dbCommand, IDbDataParameter[] dbParameters)
        {
            if (ArrayUtils.IsNullOrEmpty(dbParameters))
            {
                return;
            }

            foreach (var parameter in dbParameters)
            {
                dbCommand.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// A NULL column reads as Guid.Empty.
        /// </summary>
        protected static Guid ReadGuid(IDataReader dataReader, int columnIndex)
        {
            var id = ReadNullGuid(dataReader, columnIndex);
            if (id.HasValue)
            {
                return id.Value;
            }
            return Guid.Empty;
        }
        /// <summary>
        /// A null reader or a NULL value gives 0; otherwise GetInt32 requires an int column.
        /// </summary>
        protected static int ReadInt(IDataReader dataReader, int columnIndex)
        {
            if (dataReader == null)
            {
                return 0;
            }

            if (dataReader.IsDBNull(columnIndex))
            {
                return 0;
            }

            return dataReader.GetInt32(columnIndex);
        }

        /// <summary>
        /// Handles both native GUID columns and GUIDs stored as text; text is parsed by the Guid
        /// constructor, which throws on a malformed value.
        /// </summary>
        protected static Guid? ReadNullGuid(IDataReader dataReader, int columnIndex)
        {
            if (dataReader == null)
            {
                return null;
            }

            if (dataReader.IsDBNull(columnIndex))
            {
                return null;
            }

            var value = dataReader.GetValue(columnIndex);
            if (value is Guid)
            {
                var id = (Guid)value;
                return id;
            }

            // Non-Guid values go through ToString, so a GUID stored as text is parsed.
            return new Guid(value.ToString());
        }

        protected static string ReadNullString(IDataReader dataReader, int columnIndex)
        {
            if (dataReader == null)
            {
                return null;
            }

            if (dataReader.IsDBNull(columnIndex))
            {
                return null;
            }

            return dataReader.GetString(columnIndex);
        }

        protected void AddParameterIfMissing(IDbCommand dbCommand, string name, object value)
        {
            if (dbCommand.Parameters.Contains(name))
            {
                return;
            }

            this.AddParameter(dbCommand, name, value);
        }

        /// <summary>
        /// Unlike CreateParameter, the value is stored as is with no null-to-DBNull conversion.
        /// </summary>
        protected void AddParameter(IDbCommand dbCommand, string name, object value)
        {
            if (dbCommand == null)
            {
                return;
            }

            var parameter = dbCommand.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;

            dbCommand.Parameters.Add(parameter);
        }

        /// <summary>
        /// Clearing user name and password also makes HasValidatedCredentials, and so
        /// IsAccessRequestReady, false.
        /// </summary>
        protected override void BeforeLogoff()
        {
            this.ConnectionPassword = null;
            this.ConnectionDomain = null;
            this.ConnectionUserName = null;
        }

        /// <summary>
        /// Runs in the caller's transaction, so rows inserted earlier in the same batch are
        /// counted.
        /// </summary>
        protected virtual bool ConnectionExists(Guid connectionID, IDbTransaction transaction)
        {
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@ID", this.GetGuidValue(connectionID))
            };

            return this.ExecuteScalar(string.Format("select count(*) from {0}Connections where id=?", this.SQLTablePrefix), transaction, parameters) > 0;
        }

        protected override DatabaseUpdater CreateDatabaseUpdater()
        {
            var upgrader = new DatabaseUpdater(this);
            return upgrader;
        }

        /// <summary>
        /// SqlClient defaults; subclasses for other engines override both factories together so
        /// adapters and parameters match the connection type.
        /// </summary>
        protected virtual IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
        {
            IDbDataAdapter adapter = new SqlDataAdapter();
            adapter.SelectCommand = dbCommand;
            return adapter;
        }

        protected virtual IDbDataParameter CreateParameter()
        {
            return new SqlParameter();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new DatabaseSecuritySubDataSource();
        }

        /// <summary>
        /// Deletes one connection row inside the caller's transaction. With version history
        /// support, the modified date and user names are first stamped on the row, so the row
        /// carries the deleting user at the moment it is removed.
        /// </summary>
        protected virtual void DeleteConnection(Connection connection, IDbTransaction dbTransaction)
        {
            if (this.Log.IsVersionHistorySupported)
            {
                var sql = $"update {this.SQLTablePrefix}Connections set ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? WHERE ID=?";

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@ModifiedDate", DateTime.UtcNow));
                parameters.Add(this.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName, 256)));
                parameters.Add(this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256)));
                parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));

                this.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
            }

            {
                string sql = $"delete from {this.SQLTablePrefix}Connections WHERE ID = ?";

                IDbDataParameter[] parameters =
                {
                    this.CreateParameter("@ID", this.GetGuidValue(connection.ID))
                };

                this.ExecuteNonQuery(sql, dbTransaction, parameters);
            }
        }

        /// <summary>
        /// Keeps a single root per repository. It looks for another root row in the same repository
        /// (NULL counting as default). For an insert it throws RootException; for an update it
        /// deletes the other roots, e.g. updating root R1 while R2 is also a root removes R2.
        /// </summary>
        protected virtual void DetectDuplicateRoots(Connection root, IDbTransaction dbTransaction, string repositoryId, bool update)
        {
            if (root == null)
            {
                return;
            }

            if (dbTransaction == null)
            {
                return;
            }

            {
                var query = @"select 1
from {0}Connections c
where c.ID != ? and c.ConnectionType = ?{1}";

                // The repository predicate uses two '?', filled by @DefaultRepositoryID and
                // @RepositoryID in that order, which is why they are appended after @ID and
                // @ConnectionType.
                var predicate = this.Security != null && this.Security.IsRepositorySupported ? $" and {this.SQLIsNullSyntax}(c.RepositoryID, ?) = ?" : string.Empty;
                query = string.Format(query, this.SQLTablePrefix, predicate);

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(root.ID)));
                parameters.Add(this.CreateParameter("@ConnectionType", (int)ConnectionType.Root));

                if (this.Security != null && this.Security.IsRepositorySupported)
                {
                    parameters.Add(this.CreateParameter("@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
                    parameters.Add(this.CreateParameter("@RepositoryID", this.GetGuidValue(repositoryId, ConnectionDefinitionManager.DefaultRepositoryID)));
                }

                // "select 1" returns null when no other root exists, which the null check below
                // treats as nothing to do.
                var alreadyExists = this.ExecuteScalar<object>(query, dbTransaction, parameters.ToArray());

                if (alreadyExists == null || alreadyExists == DBNull.Value)
                {
                    return;
                }

                // Inserting a second root is rejected; the deletion below runs only for an update.
                if (!update)
                {
                    throw new RootException("Duplicate root creation detected!");
                }
            }

            {
                // "delete c from ... c" is SQL Server's alias-delete form; it uses the same
                // predicate and parameter order as the check above.
                var query = @"delete c
from {0}Connections c
where c.ID != ? and c.ConnectionType = ?{1}";

                var predicate = this.Security != null && this.Security.IsRepositorySupported ? $" and {this.SQLIsNullSyntax}(c.RepositoryID, ?) = ?" : string.Empty;
                query = string.Format(query, this.SQLTablePrefix, predicate);

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(root.ID)));
                parameters.Add(this.CreateParameter("@ConnectionType", (int)ConnectionType.Root));

                if (this.Security != null && this.Security.IsRepositorySupported)
                {
                    parameters.Add(this.CreateParameter("@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
                    parameters.Add(this.CreateParameter("@RepositoryID", this.GetGuidValue(repositoryId, ConnectionDefinitionManager.DefaultRepositoryID)));
                }

                this.ExecuteNonQuery(query, dbTransaction, parameters.ToArray());
            }
        }

        /// <summary>
        /// Reads the root connection straight from a given connection string, before the data
        /// source's own connection is set up; it returns the first root that decrypts, or null.
        /// </summary>
        protected Connection GetInitialConnectionRoot(string connectionString)
        {
            List<Connection> result;

            using (DebugStopwatchManager.Create("GetInitialConnectionRoot"))
            {
                var connectionInfos = new List<DatabaseConnectionInformation>();
                using (var connection = this.CreateDbConnection(connectionString))
                {
                    if (connection == null)
                    {
                        return null;
                    }

                    this.OpenConnection(connection);

                    // The table name has no prefix, and every count column is selected even though
                    // ReadConnections reads them only when the matching Support flag is on.
                    using (var cmd = this.CreateDbCommand("select c.ID, c.Data, c.AttachmentCount, c.AttachmentPrivateCount, c.TodoOpenCount, c.HandbookCount, c.SecurityGroup from Connections c where ConnectionType = ?;", connection))
                    {
                        this.AddParameter(cmd, "@ConnectionType", (int)ConnectionType.Root);
                        this.PrepareDbCommand(cmd);

                        using (DebugStopwatchManager.Create(FormatLogSQL(cmd.CommandText), true, ProfilerLevel.Sql))
                        {
                            using (var dataReader = cmd.ExecuteReader())
                            {
                                this.ReadConnections(dataReader, connectionInfos);
                            }
                        }
                    }
                }

                result = new List<Connection>();
                this.DecryptAndDeserializeConnections(connectionInfos, result);

                if (result.Count > 0)
                {
                    return result[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the newest row version visible to this vault, checked against the server's
        /// current version counter. A version newer than the server counter means the data is
        /// inconsistent, and a DisconnectConnectionException is thrown.
        /// </summary>
        protected virtual byte[] GetMaxSessionVersion()
        {
            IDbDataParameter[] parameters =
            {
                this.CreateParameter("@RepositoryID", this.GetGuidValue(RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID)),
                this.CreateParameter("@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)),
                this.CreateParameter("@GlobalRepositoryID", this.GetGuidValue(RepositoryManager.GlobalRepositoryID)),
            };

            using (var dbconnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbconnection);

                // The query's named parameters are matched by name; the reader is read for its
                // first row only.
                var maxVersionReader = this.ExecuteReader(this.SQLMaxVersion, dbconnection, parameters);
                while (maxVersionReader.Read())
                {
                    var version = this.ConvertVersionToBytes(maxVersionReader[0]);
                    var maxVersion = this.ConvertVersionToBytes(maxVersionReader[1]);

                    // When the first column converts to null, the minimum version is used.
                    if (version == null)
                    {
                        return MinVersion;
                    }

                    // Column 1 is the server's current version (SQLServerCurrentVersion) and
                    // column 0 the highest row version, e.g. rows up to 0x...10 with a server
                    // counter of 0x...0F throw.
                    if (ByteArrayComparer.CompareArray(maxVersion, version) < 0)
                    {
                        throw new DisconnectConnectionException(this.SupportResetConnectionHistorySQL ? MsgResources.YourUnderlyingDatabaseHasInconsistencyIssuesFixIT : MsgResources.YourUnderlyingDatabaseHasInconsistencyIssues,
                            this, true);
                    }

                    return version;
                }

                return MinVersion;
            }
        }

        /// <summary>
        /// Chooses where a saved connection goes: templates always go to the global repository,
        /// then an explicit repositoryID, then the current RepositoryID, falling back to the
        /// default repository when it is blank or not a GUID.
        /// </summary>
        protected object GetRepositoryID(Connection connection, Guid? repositoryID)
        {
            if (connection.IsTemplate)
            {
                return this.GetGuidValue(RepositoryManager.GlobalRepositoryID);
            }

            if (repositoryID != null)
            {
                return this.GetGuidValue(repositoryID);
            }

            var repoID = this.GetGuidValue(this.RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID);

            return repoID;
        }

        /// <summary>
        /// Appends AdvancedParameters lines to a connection string without overriding its keys. For
        /// example "Server=a;Database=b" with "Database=c\nConnect Timeout=30\nPooling=" gives
        /// "Server=a;Database=b;Connect Timeout=30;": Database is already set and "Pooling=" has no
        /// value.
        /// </summary>
        protected virtual string InjectAdvancedSettings(string connectionString)
        {
            // Ensures the final segment is terminated, because SplitConnectionString drops text
            // after the last ';'.
            connectionString = connectionString.EnsureTraillingString(";");

            var init = this.SplitConnectionString(connectionString)
                .Where(t => t.Contains("="))
                .Select(t => new KeyValuePair<string, string>(t.Split(new char[] { '=' }).FirstOrDefault(), t))
                .Where(t => !string.IsNullOrEmpty(t.Key)).ToList();

            // An empty list of the same element type; the loop below keeps the first occurrence of
            // each key, so duplicate keys in the original string collapse to the first.
            var output = init.Where(t => false).ToList();

            init.ForEach(i =>
            {
                if (output.All(t => t.Key != i.Key))
                {
                    output.Add(i);
                }
            });

            // Relies on the getter having turned every line ending into "\n"; lines are trimmed
            // and blank lines dropped.
            var modifiers = (this.AdvancedParameters ?? string.Empty).Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()).ToArray();

            if (ArrayUtils.IsNullOrEmpty(modifiers))
            {
                return output.Select(p => p.Value).Aggregate((p, n) => p + ";" + n).EnsureTraillingString(";");
            }

            // Keys compare exactly (case-sensitive, text before the first '='), so "database=c"
            // would be appended next to an existing "Database=b".
            modifiers
                .Select(t => new KeyValuePair<string, string>(t.Split(new char[] { '=' }).FirstOrDefault(), t))
                .Where(t => !string.IsNullOrEmpty(t.Key))
                .Where(t => !t.Value.Trim().EndsWith("=")).ToList()
                .ForEach(i =>
                {
                    if (output.All(t => t.Key != i.Key))
                    {
                        output.Add(i);
                    }
                });

            return output.Select(p => p.Value).Aggregate((p, n) => p + ";" + n).EnsureTraillingString(";");
        }

        /// <summary>
        /// Fills {REPOSITORY} with a filter on the current vault plus the global vault, NULL
        /// counting as default, and then switches filterPrefix to " AND " for the next clause.
        /// Without repository support, or when allEntries is set, the placeholder is simply
        /// removed.
        /// </summary>
        protected virtual void InjectRepositorySql(IDbCommand dbCommand, ref string filterPrefix, bool allEntries = false, string tableAlias = "c", bool includeMovedToOtherRepo = false)
        {
            if (dbCommand == null)
            {
                return;
            }

            if (!this.IsAdvancedDataSource)
            {
                return;
            }

            // Non-advanced data sources return earlier; their basic SELECT has no placeholders to
            // fill.
            if (this.Security == null || !this.Security.IsRepositorySupported || allEntries)
            {
                dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", string.Empty);
                return;
            }

            // With includeMovedToOtherRepo the closing and opening parentheses fit the
            // deleted-rows template "((ch.HistoryType = 'D'{REPOSITORY}))". The result matches
            // rows deleted in this vault or moved out of it.
            var movedToOtherRepo = string.Empty;
            if (includeMovedToOtherRepo)
            {
                movedToOtherRepo = $") OR ({tableAlias}.HistoryType = 'M' AND {this.SQLIsNullSyntax}({tableAlias}.RepositoryID, @DefaultRepositoryID) NOT IN (@RepositoryID, @GlobalRepositoryID)";
            }

            // String.Replace swaps every current occurrence, so call order matters: the first call
            // fills only the main SELECT, and the deleted-rows query that
            // InjectIntelligentCacheSql adds afterwards keeps its own {REPOSITORY} for the second
            // call with alias "ch".
            dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", $"{filterPrefix}{this.SQLIsNullSyntax}({tableAlias}.RepositoryID, @DefaultRepositoryID) IN (@RepositoryID, @GlobalRepositoryID){movedToOtherRepo}");

            var repoId = StringUtils.IsGuid(this.RepositoryID) ? new Guid(this.RepositoryID) : ConnectionDefinitionManager.DefaultRepositoryID;

            this.AddParameterIfMissing(dbCommand, "@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID);
            this.AddParameterIfMissing(dbCommand, "@RepositoryID", this.GetGuidValue(repoId, ConnectionDefinitionManager.DefaultRepositoryID));
            this.AddParameterIfMissing(dbCommand, "@GlobalRepositoryID", this.GetGuidValue(RepositoryManager.GlobalRepositoryID));

            // Only the caller's variable changes, so the next injected filter starts with AND.
            filterPrefix = " AND ";
        }

        /// <summary>
        /// Encrypts the connection with the security provider and inserts it. Basic data sources
        /// store only ID and Data; advanced ones also store the searchable columns and audit
        /// fields, plus RepositoryID when repositories are supported.
        /// </summary>
        protected void InsertConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
        {
            // File serialization mode is set on the connection itself before encryption, so the
            // object keeps that mode afterwards.
            connection.SerializationMode = SerializationMode.File;
            var data = provider.Encrypt(this, connection);
            // An empty encryption result means nothing is written, with no error raised.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            {
                var sql = "INSERT INTO {TABLE-PREFIX}Connections (ID, Data) VALUES (?, ?)";

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
                parameters.Add(this.CreateParameter("@Data", data));

                // The parameters below are added in column order so the thirteen '?' markers bind
                // correctly; the optional RepositoryID comes last.
                if (this.IsAdvancedDataSource)
                {
                    sql = "INSERT INTO {TABLE-PREFIX}Connections (ID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, UnsafePassword{REPOSITORY}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{REPOSITORY-VALUE})";

                    object securityGroup = connection.SecurityGroup;
                    // An empty or non-GUID security group is stored as NULL.
                    if (StringUtils.ToGuid(securityGroup) == Guid.Empty)
                    {
                        securityGroup = DBNull.Value;
                    }

                    parameters.Add(this.CreateParameter("@SecurityGroup", securityGroup));
                    parameters.Add(this.CreateParameter("@Name", ToDBString(connection.Name, 200)));
                    parameters.Add(this.CreateParameter("@ConnectionType", connection.ConnectionType));
                    parameters.Add(this.CreateParameter("@ConnectionSubType", connection.ConnectionSubType));
                    parameters.Add(this.CreateParameter("@GroupName", connection.Group));
                    parameters.Add(this.CreateParameter("@MetaData", connection.GetMetaDataString()));
                    parameters.Add(this.CreateParameter("@CreationDate", DateTime.UtcNow));
                    parameters.Add(this.CreateParameter("@ModifiedDate", DateTime.UtcNow));
                    parameters.Add(this.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName, 256)));
                    parameters.Add(this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256)));
                    // Adds exactly one parameter whatever the outcome, keeping the UnsafePassword
                    // '?' aligned.
                    this.SetUnsafePasswordParameter(connection, parameters);

                    // Both repository placeholders are always replaced, either with the extra
                    // column and marker or with nothing.
                    if (this.Security != null && this.Security.IsRepositorySupported)
                    {
                        sql = sql.Replace("{REPOSITORY}", ", RepositoryID");
                        sql = sql.Replace("{REPOSITORY-VALUE}", ", ?");
                        parameters.Add(this.CreateParameter("@RepositoryID", this.GetRepositoryID(connection, repositoryID)));
                    }
                    else
                    {
                        sql = sql.Replace("{REPOSITORY}", string.Empty);
                        sql = sql.Replace("{REPOSITORY-VALUE}", string.Empty);
                    }
                }

                // The table prefix is substituted last so it covers every {TABLE-PREFIX} in
                // whichever template was chosen.
                sql = sql.Replace("{TABLE-PREFIX}", this.SQLTablePrefix);
                this.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
            }
        }

        protected virtual bool IsDVLSEncryptedDatabase()
        {
            return false;
        }

        protected virtual bool IsReadyToQueryDatabase()
        {
            return true;
        }

        /// <summary>
        /// Builds a LIKE pattern in which startTag adds a trailing '%' (matching values that start
        /// with the text) and endTag adds a leading '%'. For example "web" gives "%web%" for
        /// Contains, "web%" for StartsWith and "%web" for EndsWith; an empty value gives "%", or ""
        /// when both flags are off.
        /// </summary>
        protected virtual string LikeEscapeString(string value, bool startTag = true, bool endTag = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (!startTag && !endTag)
                {
                    return string.Empty;
                }

                return "%";
            }

            // An existing trailing '%' is not doubled; the same goes for a leading '%' below.
            if (startTag && !value.EndsWith("%"))
            {
                value += "%";
            }

            if (endTag && !value.StartsWith("%"))
            {
                value = "%" + value;
            }

            return value;
        }

        /// <summary>
        /// Turns the DatabaseInfo row into settings. It also sets ConnectionCacheID from the cache
        /// column and attaches the licenses. Missing settings are created and written back, and a
        /// missing DBID is generated and saved.
        /// </summary>
        protected virtual DataSourceSettings ProcessDataSourceSettings(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0)
            {
                return DataSourceManager.CreateNewDataSourceSettings();
            }

            var row = dataTable.Rows[0];

            // A side effect: reading settings refreshes the in-memory cache ID used by
            // HasSecurityChanged.
            if (dataTable.Columns.Contains(this.CacheFieldName))
            {
                this.ConnectionCacheID = row[this.CacheFieldName].ToString();
            }

            string license = string.Empty;
            if (dataTable.Columns.Contains("Licenses"))
            {
                license = row["Licenses"].ToString();
            }

            string settings = null;

            if (dataTable.Columns.Contains("Settings"))
            {
                settings = row["Settings"].ToString();
            }

            // An empty Settings cell creates default settings and saves them through the public
            // SaveDataSourceSettings, which opens its own connection and transaction even when
            // this was reached from a transaction overload.
            if (string.IsNullOrEmpty(settings))
            {
                var dataSourceSettings = DataSourceManager.CreateNewDataSourceSettings();
                this.SaveDataSourceSettings(dataSourceSettings);
                InjectLicense(dataSourceSettings, license);
                return dataSourceSettings;
            }

            try
            {
                var dataSourceSettings = SerializationManager.LoadObjectFromString<DataSourceSettings>(settings);

                // The generated DBID is an uppercase GUID string and is saved at once, so later
                // reads keep the same ID.
                if (string.IsNullOrEmpty(dataSourceSettings.DBID))
                {
                    dataSourceSettings.DBID = Guid.NewGuid().ToString().ToUpperInvariant();
                    this.SaveDataSourceSettings(dataSourceSettings);
                }

                InjectLicense(dataSourceSettings, license);
                return dataSourceSettings;
            }
            catch (Exception ex)
            {
                // Unreadable settings fall back to fresh defaults that are not saved, so the
                // stored text stays for inspection; licenses are not attached on this path.
                LogManager.LogError(ex.ToString());

                if (OptionManager.Options.DebugLevel > 0)
                {
                    UIManager.ShowErrorMessage(settings);
                }

                return DataSourceManager.CreateNewDataSourceSettings();
            }
        }

        /// <summary>
        /// Reads the repository row from the next result set, or from the current one when
        /// readNextResult is false, as with the split-command path's fresh reader. A NULL first
        /// column or no row gives null.
        /// </summary>
        protected virtual Entities.RepositoryEntity ReadRepository(IDataReader dataReader, bool readNextResult = true)
        {
            if (dataReader == null)
            {
                return null;
            }

            if (!this.Security.IsRepositorySupported)
            {
                return null;
            }

            // A false readNextResult means the reader is already on the repository result set.
            if (!readNextResult || dataReader.NextResult())
            {
                if (dataReader.Read())
                {
                    // Repository does not exists.
                    if (dataReader[0] == DBNull.Value)
                    {
                        return null;
                    }

                    return Entities.RepositoryEntity.FromDataReader(dataReader);
                }
            }

            return null;
        }

        /// <summary>
        /// Serializes the licenses, encrypts them with Key() and writes them to
        /// DatabaseInfo.Licenses; an empty list or an empty encryption result stores NULL. The
        /// method reports success after the write.
        /// </summary>
        protected override Entities.BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
        {
            object value = DBNull.Value;
            if (!ArrayUtils.IsNullOrEmpty(licenses))
            {
                var license = BusinessManager.EncryptionService.EncryptBasic(SerializationManager.SaveObjectToString(licenses), Key());
                if (!string.IsNullOrEmpty(license))
                {
                    value = license;
                }
            }

            using (var connection = this.CreateDbConnection())
            {
                this.OpenConnection(connection);

                string sql = "UPDATE " + this.SQLTablePrefix + "DatabaseInfo SET Licenses = ?";

                IDbDataParameter[] parameters =
                {
                    this.CreateParameter("@Licenses", value)
                };

                this.ExecuteNonQuery(sql, parameters);
            }

            // Success is reported unconditionally; an exception from the update propagates
            // instead.
            return new SaveInfoEntity(SaveResult.Sucess);
        }

        /// <summary>
        /// Base keeps the batch as one command; a subclass can return one command per statement,
        /// and ReadConnections then reads each result from its own reader.
        /// </summary>
        protected virtual IEnumerable<IDbCommand> SplitCommands(IDbCommand dbCommand)
        {
            if (dbCommand == null)
            {
                return new IDbCommand[0];
            }

            return new[] { dbCommand };
        }

        /// <summary>
        /// Encrypts and updates an existing row. Advanced data sources also refresh the searchable
        /// and audit columns, can renew PermissionCacheID, and with repository support wrap the
        /// update in a script that detects a vault move.
        /// </summary>
        protected virtual void UpdateConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
        {
            connection.SerializationMode = SerializationMode.File;
            var data = provider.Encrypt(this, connection);
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            {
                var sql = "update {TABLE-PREFIX}Connections set Data=? where ID = ?";

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@Data", data));
                // Tracks whether @ID still has to go at the end; the repository path adds it
                // earlier itself.
                var idParameterAdded = true;

                if (this.IsAdvancedDataSource)
                {
                    sql = "update {TABLE-PREFIX}Connections set Data = ?, SecurityGroup = ?, Name = ? , ConnectionType = ?, ConnectionSubType = ?, GroupName = ?, MetaData = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, UnsafePassword = ?{PERMISSION_CHANGED}{REPOSITORY} where ID = ?;";

                    object securityGroup = connection.SecurityGroup;
                    if (StringUtils.ToGuid(securityGroup) == Guid.Empty)
                    {
                        securityGroup = DBNull.Value;
                    }

                    parameters.Add(this.CreateParameter("@SecurityGroup", securityGroup));
                    parameters.Add(this.CreateParameter("@Name", ToDBString(connection.Name, 200)));
                    parameters.Add(this.CreateParameter("@ConnectionType", connection.ConnectionType));
                    parameters.Add(this.CreateParameter("@ConnectionSubType", connection.ConnectionSubType));
                    parameters.Add(this.CreateParameter("@GroupName", connection.Group));
                    parameters.Add(this.CreateParameter("@MetaData", connection.GetMetaDataString()));
                    parameters.Add(this.CreateParameter("@ModifiedDate", DateTime.UtcNow));
                    parameters.Add(this.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName, 256)));
                    parameters.Add(this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256)));
                    this.SetUnsafePasswordParameter(connection, parameters);

                    // A new PermissionCacheID is written only when the security provider supports
                    // it and the connection is flagged as having changed permissions.
                    if (this.Security != null && this.Security.IsPermissionChangedSupported && connection.PermissionChanged)
                    {
                        sql = sql.Replace("{PERMISSION_CHANGED}", $", {"PermissionCacheID"} = ? ");
                        parameters.Add(this.CreateParameter("@PermissionCacheID", this.GetGuidValue(Guid.NewGuid())));
                    }
                    else
                    {
                        sql = sql.Replace("{PERMISSION_CHANGED}", string.Empty);
                    }

                    // The parameter order here is RepositoryID, ID, then DefaultRepositoryID. The
                    // last two '?' of the inner update take RepositoryID and ID, and
                    // DefaultRepositoryID, with no '?' left for it, is only referenced by name in
                    // the script.
                    if (this.Security != null && this.Security.IsRepositorySupported)
                    {
                        // The move check runs before the update because afterwards the stored
                        // repository would already equal the target. On a move, the script renews
                        // ConnectionCacheID, marks the newest history row 'M' and rewrites
                        // RepositoryID on all history and log rows of the connection.
                        var movingRepositoryV2 =
                            @"declare @movingRepository bit; set @movingRepository = 0;

if not exists (select 1 from {TABLE-PREFIX}Connections where ID = @ID and coalesce(RepositoryID, @DefaultRepositoryID) = coalesce(@RepositoryID, @DefaultRepositoryID))
begin
    set @movingRepository = 1;
end;

{UPDATE}

if (@movingRepository = 1)
begin
    -- this is no longer needed, we don't support Simple Caching anymore - jdoe - 09/06/2018
    update {TABLE-PREFIX}DatabaseInfo set ConnectionCacheID = newid();

    declare @HistoryID int;
    select @HistoryID = max(ID) from {TABLE-PREFIX}ConnectionHistory where ConnectionID = @ID;

    update {TABLE-PREFIX}ConnectionHistory set HistoryType = 'M' where ID = @HistoryID;

    update {TABLE-PREFIX}ConnectionHistory
    set
        RepositoryID = @RepositoryID{SUPPORT-ORIGINAL-REPOSITORY-ID}
    where ConnectionID = @ID;

    update {TABLE-PREFIX}ConnectionLog
    set
        RepositoryID = @RepositoryID{SUPPORT-ORIGINAL-REPOSITORY-ID}
    where ConnectionID = @ID;
end;";
                        // coalesce keeps an existing OriginalRepositoryID, so only the first move
                        // records where the connection came from.
                        var originalRepositoryId = this.IsOriginalRepositoryIDSupported
                            ? @",
        OriginalRepositoryID = coalesce(OriginalRepositoryID, RepositoryID, @DefaultRepositoryID)"
                            : string.Empty;

                        // The inner UPDATE is embedded first and {REPOSITORY} replaced afterwards,
                        // so the placeholder inside the embedded statement is filled too.
                        sql = movingRepositoryV2.Replace("{SUPPORT-ORIGINAL-REPOSITORY-ID}", originalRepositoryId).Replace("{UPDATE}", sql);
                        sql = sql.Replace("{REPOSITORY}", $", {"RepositoryID"} = ?");
                        parameters.Add(this.CreateParameter("@RepositoryID", this.GetRepositoryID(connection, repositoryID)));
                        parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
                        // Prevents a second @ID being appended at the end.
                        idParameterAdded = false;
                        parameters.Add(this.CreateParameter("@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
                    }
                    else
                    {
                        sql = sql.Replace("{REPOSITORY}", string.Empty);
                    }
                }

                // Every non-repository path ends with "where ID = ?", so @ID must be the last
                // parameter.
                if (idParameterAdded)
                {
                    parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
                }

                sql = sql.Replace("{TABLE-PREFIX}", this.SQLTablePrefix);

                this.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
            }
        }

        protected void SetUnsafePasswordParameter(Connection connection, List<IDbDataParameter> parameters)
        {
            var unsafePassword = (string)null;
            if (!string.IsNullOrEmpty(SecurityManager.ConnectionUnsafePassword))
            {
                unsafePassword = DatabaseConnectionDataSource.EncryptUnsafePassword(ConnectionTypeManager.GetHostPassword(connection, false));
            }
            parameters.Add(this.CreateParameter("@UnsafePassword", unsafePassword));
        }

        protected DialogResult ShowUpgradeNotAvailable(IWindow parentWindow, Dictionary<string, int> values, bool showUpgrade, bool useSchema = true)
        {
            return UIService.ShowUpgradeNotAvailable(this, parentWindow, values, showUpgrade, useSchema);
        }

        /// <summary>
        /// Returns an empty string when no ConnectionUnsafePassword is configured; otherwise it
        /// encodes the password keyed by that value.
        /// </summary>
        private static string EncryptUnsafePassword(string password)
        {
            if (string.IsNullOrEmpty(SecurityManager.ConnectionUnsafePassword))
            {
                return string.Empty;
            }

            return ObfuscationUtils.Obfuscate(password, SecurityManager.ConnectionUnsafePassword);
        }

        /// <summary>
        /// An empty license text gives an empty array rather than null; otherwise it is decrypted
        /// with Key() and deserialized as a license list.
        /// </summary>
        private static void InjectLicense(DataSourceSettings dataSourceSettings, string license)
        {
            if (dataSourceSettings == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(license))
            {
                dataSourceSettings.Licenses = new DataSourceLicense[0];
                return;
            }

            // Must use the same key as SaveLicense, or stored licenses cannot be read back.
            var l = BusinessManager.EncryptionService.DecryptBasic(license, Key());
            dataSourceSettings.Licenses = SerializationManager.LoadObjectFromString<List<DataSourceLicense>>(l, true).ToArray();
        }

        /// <summary>
        /// One fixed key shared by SaveLicense, InjectLicense and DBLoginPassword; changing it
        /// makes every value stored under the old key unreadable.
        /// </summary>
        private static string Key()
        {
            return "<obfuscation-key-placeholder>";
        }

        /// <summary>
        /// Logs only in multi-threaded mode with threading debug on, and only for items the bulk
        /// pass left without a Connection. The log line says whether decryption (no Data) or
        /// deserialization failed.
        /// </summary>
        private static void LogDecryptAndDesrializeConnections(DatabaseConnectionInformation connectionInfoThread)
        {
            if (RunMultiThreaded && OptionManager.Options.IsDebugLevel(DebugLevel.Threading))
            {
                if (connectionInfoThread.Connection == null)
                {
                    var content = connectionInfoThread.Value;
                    if (string.IsNullOrEmpty(content))
                    {
                        content = "<empty/>";
                    }

                    LogManager.LogDebug($"Connection [ID:{connectionInfoThread.ConnectionID}] did not multi-thread {(string.IsNullOrEmpty(connectionInfoThread.Data) ? "decrypt" : "deserialize")} [Data:{content}]", DebugLevel.Threading);
                }
            }
        }

        /// <summary>
        /// No-op hooks; values pass through unchanged.
        /// </summary>
        private void CheckEncryptionConfig()
        {
        }

        private string EncryptWithEncryptionConfig(string value)
        {
            return value;
        }

        private string DecryptWithEncryptionConfig(string value)
        {
            return value;
        }

        /// <summary>
        /// Builds a query for every row of one repository. Unlike the load command, its version,
        /// deleted, max-version and repository-exists slots are all blanked, so it returns a single
        /// result set.
        /// </summary>
        private IDbCommand CreateGetAllRepositoryEntriesCommand(IDbConnection dbConnection, Guid repositoryID)
        {
            if (dbConnection == null)
            {
                return null;
            }

            var cmd = this.CreateDbCommand("select c.ID, c.Data from {TABLE-PREFIX}Connections c;", dbConnection);

            var repositoryFilterPrefix = " where ";

            // The advanced template must be in place before the filter, since it is what contains
            // {REPOSITORY}; for basic data sources repositoryID is ignored.
            this.InjectAdvancedDataSourceSql(cmd);
            this.InjectRepositoryFilter(cmd, ref repositoryFilterPrefix, repositoryID);

            // Blanks the remaining slots so no braces reach the server.
            var s = cmd.CommandText.Replace("{VERSION-FILTER}", string.Empty);
            s = s.Replace("{DELETED}", string.Empty);
            s = s.Replace("{MAX-VERSION}", string.Empty);
            s = s.Replace("{REPOSITORYEXISTS}", string.Empty);
            s = s.Replace("{TABLE-PREFIX}", this.SQLTablePrefix);

            cmd.CommandText = s;

            this.PrepareDbCommand(cmd);

            return cmd;
        }

        /// <summary>
        /// Builds the load query: the column template first, then the repository filter, then the
        /// cache-version filter with the deleted-rows and max-version queries, then the
        /// repository-exists query. Result sets therefore come back as connections, deleted rows,
        /// max version and repository row, each present only when its feature is on.
        /// </summary>
        private IDbCommand CreateGetConnectionsCommand(IDbConnection dbConnection, bool allEntries = false)
        {
            if (dbConnection == null)
            {
                return null;
            }

            var cmd = this.CreateDbCommand("SELECT c.ID, c.Data FROM {TABLE-PREFIX}Connections c;", dbConnection);

            var filterPrefix = " WHERE ";

            // Replaces the whole command text for advanced data sources, so it has to come before
            // any placeholder is filled.
            this.InjectAdvancedDataSourceSql(cmd);
            this.InjectRepositorySql(cmd, ref filterPrefix, allEntries);
            // Adds the deleted-rows query, which carries its own {REPOSITORY} for the next call.
            this.InjectIntelligentCacheSql(cmd, ref filterPrefix, allEntries);

            // A fixed " AND " because the deleted-rows query already has a WHERE clause.
            var filterAffix = " AND ";
            this.InjectRepositorySql(cmd, ref filterAffix, allEntries, "ch", true);
            // Must run after the other filters; it fills only the {REPOSITORYEXISTS} slot at the
            // end.
            this.InjectRepositoryExistsSql(cmd, allEntries);

            cmd.CommandText = cmd.CommandText.Replace("{TABLE-PREFIX}", this.SQLTablePrefix);
            this.PrepareDbCommand(cmd);

            return cmd;
        }

        /// <summary>
        /// Runs the bulk decrypt and deserialize step, then checks each item and retries where
        /// needed. Only items ending with a non-null Connection are appended to result.
        /// </summary>
        private void DecryptAndDeserializeConnections(List<DatabaseConnectionInformation> connectionInfos, List<Connection> result)
        {
            // Bulk step; whether it runs on several threads is decided inside
            // DatabaseConnectionInformation.
            DatabaseConnectionInformation.DecryptAndDeserializeData(this, connectionInfos);
            var engine = this.Engine;
            foreach (var connectionInfo in connectionInfos)
            {
                LogDecryptAndDesrializeConnections(connectionInfo);
                connectionInfo.Engine = engine;
                // Verification may decrypt and deserialize again synchronously; items that still
                // fail are left out silently.
                if (this.VerifyDecryptAndDesrializeConnections(connectionInfo))
                {
                    if (connectionInfo.Connection != null)
                    {
                        result.Add(connectionInfo.Connection);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the user's setting of the given type on a fresh connection.
        /// </summary>
        private void DeleteUserRoamingSettings(Guid userID, UserRoamingSettingType favorite)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                var sql = "delete UserRoamingSettings where UserID = ? AND SettingType = ?";

                var parameters = new List<IDbDataParameter>();

                parameters.Add(this.CreateParameter("@UserID", this.GetGuidValue(userID)));
                parameters.Add(this.CreateParameter("@SettingType", (int)favorite));

                this.ExecuteNonQuery(sql, parameters.ToArray());
            }
        }

        /// <summary>
        /// Only roots go on to DetectDuplicateRoots; an explicit repositoryID takes precedence over
        /// the current RepositoryID.
        /// </summary>
        private void DetectExtraRootConnection(Connection root, IDbTransaction dbTransaction, Guid? repositoryID, bool update)
        {
            if (root == null)
            {
                return;
            }

            if (root.ConnectionType != ConnectionType.Root)
            {
                return;
            }

            this.DetectDuplicateRoots(root, dbTransaction, repositoryID.HasValue ? repositoryID.ToString() : this.RepositoryID, update);
        }

        /// <summary>
        /// Checks for the current user's setting of this type; a count above zero means an update
        /// rather than an insert.
        /// </summary>
        private bool ExistsUserRoamingSettings(UserRoamingSettingType settingType)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                var parameters = new List<IDbDataParameter>();
                parameters.Add(this.CreateParameter("@UserID", this.GetGuidValue(SecurityManager.UserInfoID)));
                parameters.Add(this.CreateParameter("@SettingType", (int)settingType));

                return this.ExecuteScalar("select count(*) from UserRoamingSettings where UserID = ? AND SettingType = ?", parameters.ToArray()) > 0;
            }
        }

        /// <summary>
        /// Searches the given vaults on the server with the filters in searchParameters. Rows from
        /// the current vault are resolved to already-loaded connections, other rows become
        /// lightweight connections with only the basic fields. It returns an empty array when there
        /// are no vault IDs, no usable predicates, or a query error, which is logged silently.
        /// </summary>
        private Connection[] GetMultiVaultConnections(Guid[] vaultIDs, MultiVaultSearchItemParameters searchParameters)
        {
            var connections = new List<Connection>();

            using (DebugStopwatchManager.Create("Database.GetConnections"))
            {
                // The vault IDs are joined into an OR chain placed inside its own parentheses in
                // the final SQL.
                var extraEntry = string.Empty;
                if (vaultIDs != null && vaultIDs.Any())
                {
                    foreach (var id in vaultIDs)
                    {
                        if (string.IsNullOrWhiteSpace(extraEntry))
                        {
                            extraEntry = "RepositoryID = '" + id + "'";
                        }
                        else
                        {
                            extraEntry += " OR RepositoryID = '" + id + "'";
                        }
                    }
                }


                var sql = "select c.ID, c.Name, c.ConnectionType, c.GroupName, c.Description, c.CreationDate, c.ModifiedDate, c.RepositoryID from {0}Connections c WHERE ConnectionType <> 92 AND ({1}) AND ({2})";

                var predicates = new List<string>();
                var parameters = new List<IDbDataParameter>();
                // Suffixes parameter names with the filter's position so repeated filter types
                // stay distinct, e.g. two name filters use @name0 and @name1.
                int index = 0;

                // Replaces the whole query with an XML-extracting form so the description can be
                // filtered as the column "descrip"; the local function closes over sql,
                // predicates, parameters and index.
                void GenerateDescriptionSQLServer(MultiVaultSearchItemData filter)
                {
                    sql =
                        @"WITH xoutput AS (
  SELECT CONVERT(xml, REPLACE(t.MetaData, 'encoding=""utf-8""', '')) AS col, t.ID
    FROM {0}Connections t)

SELECT c.ID, c.Name, c.ConnectionType, c.GroupName, c.CreationDate, c.ModifiedDate, c.RepositoryID, descrip FROM
(
  SELECT  ID,
    col.value('(/RDMOConnectionMetaData/Description)[1]', 'nvarchar(max)') AS descrip
  FROM xoutput
) A
INNER JOIN {0}Connections c
  ON A.ID = c.ID
WHERE ConnectionType <> 92 AND ({1}) AND ({2})";

                    if (filter.ExpressionOption == SearchItemText.Equal)
                    {
                        predicates.Add($"descrip = @descrip{index}");
                        parameters.Add(this.CreateParameter("@descrip" + index, filter.Value));
                        return;
                    }

                    bool startTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.StartsWith;
                    bool endTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.EndsWith;

                    predicates.Add($"descrip like @descrip{index}");
                    parameters.Add(this.CreateParameter("@descrip" + index, this.LikeEscapeString(filter.Value, startTag, endTag)));
                }

                // Reads the description straight from MetaData in the WHERE clause, leaving the
                // base query in place.
                void GenerateDescriptionMySQL(MultiVaultSearchItemData filter)
                {
                    if (filter.ExpressionOption == SearchItemText.Equal)
                    {
                        predicates.Add($"ExtractValue(MetaData, '//Description') = @descrip{index}");
                        parameters.Add(this.CreateParameter("@descrip" + index, filter.Value));
                        return;
                    }

                    bool startTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.StartsWith;
                    bool endTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.EndsWith;

                    predicates.Add($"ExtractValue(MetaData, '//Description') like @descrip{index}");
                    parameters.Add(this.CreateParameter("@descrip" + index, this.LikeEscapeString(filter.Value, startTag, endTag)));
                }

                // Filters are ANDed; a filter that adds no predicate, such as a blank name, still
                // advances index.
                foreach (var filter in searchParameters.Data)
                {
                    switch (filter.SearchItemType)
                    {
                        case SearchItemType.ConnectionType:
                            predicates.Add($"c.ConnectionType = @connectionType{index}");
                            // filter.Value must be a ConnectionType name or number; anything else
                            // throws from Enum.Parse before the query is built, outside the try
                            // block below.
                            parameters.Add(this.CreateParameter($"@connectionType{index}", (int)Enum.Parse(typeof(ConnectionType), filter.Value)));
                            break;
                        case SearchItemType.CreationDate:
                            // BETWEEN uses >= and <= so we don't need to adjust anything
                            predicates.Add($"c.CreationDate BETWEEN @creationStartDate{index} AND @creationEndDate{index}");
                            parameters.Add(this.CreateParameter($"@creationStartDate{index}", filter.BeginDate));
                            parameters.Add(this.CreateParameter($"@creationEndDate{index}", filter.EndDate));
                            break;
                        case SearchItemType.GroupName:
                            // A blank value adds no predicate.
                            if (!string.IsNullOrEmpty(filter.Value))
                            {
                                if (filter.ExpressionOption == SearchItemText.Equal)
                                {
                                    predicates.Add($"c.GroupName = @groupName{index}");
                                    parameters.Add(this.CreateParameter("groupName" + index, filter.Value));
                                    break;
                                }

                                bool startTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.StartsWith;
                                bool endTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.EndsWith;

                                predicates.Add($"c.GroupName like @groupName{index}");
                                parameters.Add(this.CreateParameter("@groupName" + index, this.LikeEscapeString(filter.Value, startTag, endTag)));
                            }
                            break;
                        case SearchItemType.ModificationDate:
                            // BETWEEN uses >= and <= so we don't need to adjust anything
                            predicates.Add($"c.ModifiedDate BETWEEN @modifiedStartDate{index} AND @modifiedEndDate{index}");
                            parameters.Add(this.CreateParameter($"@modifiedStartDate{index}", filter.BeginDate));
                            parameters.Add(this.CreateParameter($"@modifiedEndDate{index}", filter.EndDate));
                            break;
                        case SearchItemType.Name:
                            if (!string.IsNullOrEmpty(filter.Value))
                            {
                                if (filter.ExpressionOption == SearchItemText.Equal)
                                {
                                    predicates.Add($"c.Name = @name{index}");
                                    parameters.Add(this.CreateParameter("name" + index, filter.Value));
                                    break;
                                }

                                bool startTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.StartsWith;
                                bool endTag = filter.ExpressionOption == SearchItemText.Contains || filter.ExpressionOption == SearchItemText.EndsWith;

                                predicates.Add($"c.Name like @name{index}");
                                parameters.Add(this.CreateParameter("@name" + index, this.LikeEscapeString(filter.Value, startTag, endTag)));
                            }
                            break;
                        // Description search only has a form for the Database and MySQL data
                        // source types; any other type adds nothing.
                        case SearchItemType.Description:
                            if (string.IsNullOrWhiteSpace(filter.Value))
                            {
                                break;
                            }

                            // Dispatches on the globally active data source's type, not on this
                            // instance.
                            switch (ConnectionManager.DataSource.DataSourceType)
                            {
                                case DataSourceType.Database:
                                    GenerateDescriptionSQLServer(filter);
                                    break;
                                case DataSourceType.MySQL:
                                    GenerateDescriptionMySQL(filter);
                                    break;
                            }
                            break;
                    }

                    // Incremented for every filter, used or not.
                    index++;
                }

                DataTable results;
                try
                {
                    // Both a vault list and at least one predicate are required; the empty-array
                    // returns inside the try are not affected by the catch.
                    if (predicates.Count < 1 || string.IsNullOrWhiteSpace(extraEntry))
                    {
                        return new Connection[0];
                    }

                    results = this.GetData(string.Format(sql, this.SQLTablePrefix, extraEntry, BuildPredicates(predicates)), parameters.ToArray());
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    return new Connection[0];
                }

                if (results == null)
                {
                    return new Connection[0];
                }

                foreach (DataRow row in results.Rows)
                {
                    if (row == null)
                    {
                        continue;
                    }

                    var repoID = DataRowHelper.GetStringField(row, "RepositoryID");
                    var id = DataRowHelper.GetStringField(row, "ID");

                    Connection connection;

                    // Rows from the current vault reuse the engine's loaded connection, which can
                    // be null if it is not loaded; null connections are skipped below.
                    if (RepositoryManager.IsCurrentRepository(ConnectionManager.DataSourceID, repoID))
                    {
                        connection = EngineCurrencyManager.DataSourceEngine.FindConnection(id);
                    }
                    else
                    {
                        // A NULL type falls back to 1 through the GetIntField default, and a NULL
                        // ID becomes new Guid(""), which throws.
                        connection = ConnectionManager.CreateConnectionInstance((ConnectionType)DataRowHelper.GetIntField(row, "ConnectionType", 1));
                        connection.ID = new Guid(id ?? string.Empty);
                        connection.RepositoryID = repoID;
                        connection.Name = DataRowHelper.GetStringField(row, "Name");
                        connection.Group = DataRowHelper.GetStringField(row, "GroupName");
                        connection.Description = DataRowHelper.GetStringField(row, "Description");
                    }

                    if (connection != null)
                    {
                        connections.Add(connection);
                    }
                }

                return connections.ToArray();
            }
        }

        /// <summary>
        /// Applies the same filters in memory to the private-vault connections, narrowing the list
        /// one filter at a time. Text comparisons are case-insensitive through ToLower, and with no
        /// counted filters the result is empty rather than the whole list.
        /// </summary>
        private Connection[] GetPrivateConnections(MultiVaultSearchItemParameters searchParameters)
        {
            var connections = new List<Connection>();
            connections.AddRange(PrivateConnectionManager.Connections);

            int filterCount = 0;

            // The "continue" statements for blank text filters skip filterCount++, so only blank
            // text filters yield an empty result.
            foreach (var filter in searchParameters.Data)
            {
                switch (filter.SearchItemType)
                {
                    case SearchItemType.ConnectionType:
                        var connectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), filter.Value);
                        connections = connections.Where(x => x.ConnectionType == connectionType).ToList();
                        break;
                    case SearchItemType.CreationDate:
                        connections = connections.Where(x => x.CreationDateTime >= filter.BeginDate && x.CreationDateTime <= filter.EndDate).ToList();
                        break;
                    case SearchItemType.ModificationDate:
                        connections = connections.Where(x => x.UpdateDateTime >= filter.BeginDate && x.UpdateDateTime <= filter.EndDate).ToList();
                        break;
                    case SearchItemType.Name:
                        // continue inside a switch in a loop moves to the next filter.
                        if (string.IsNullOrWhiteSpace(filter.Value))
                        {
                            continue;
                        }

                        switch (filter.ExpressionOption)
                        {
                            case SearchItemText.Contains:
                                connections = connections.Where(x => x.Name.ToLower().Contains(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.StartsWith:
                                connections = connections.Where(x => x.Name.ToLower().StartsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.EndsWith:
                                connections = connections.Where(x => x.Name.ToLower().EndsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.Equal:
                                connections = connections.Where(x => x.Name.ToLower() == filter.Value.ToLower()).ToList();
                                break;
                        }
                        break;
                    case SearchItemType.GroupName:
                        if (string.IsNullOrWhiteSpace(filter.Value))
                        {
                            continue;
                        }

                        switch (filter.ExpressionOption)
                        {
                            case SearchItemText.Contains:
                                connections = connections.Where(x => x.Group.ToLower().Contains(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.StartsWith:
                                connections = connections.Where(x => x.Group.ToLower().StartsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.EndsWith:
                                connections = connections.Where(x => x.Group.ToLower().EndsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.Equal:
                                connections = connections.Where(x => x.Group.ToLower() == filter.Value.ToLower()).ToList();
                                break;
                        }
                        break;
                    case SearchItemType.Description:
                        if (string.IsNullOrWhiteSpace(filter.Value))
                        {
                            continue;
                        }

                        switch (filter.ExpressionOption)
                        {
                            case SearchItemText.Contains:
                                connections = connections.Where(x => x.Description.ToLower().Contains(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.StartsWith:
                                connections = connections.Where(x => x.Description.ToLower().StartsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.EndsWith:
                                connections = connections.Where(x => x.Description.ToLower().EndsWith(filter.Value.ToLower())).ToList();
                                break;
                            case SearchItemText.Equal:
                                connections = connections.Where(x => x.Description.ToLower() == filter.Value.ToLower()).ToList();
                                break;
                        }
                        break;
                }

                filterCount++;
            }

            // Returns nothing rather than every private connection when no filter was applied.
            if (filterCount <= 0)
            {
                return new Connection[0];
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Replaces the command text with the advanced column template. The optional count columns
        /// are included only when their Support flag is on, and those flags must agree with the
        /// ordinals read in ReadConnections.
        /// </summary>
        private void InjectAdvancedDataSourceSql(IDbCommand dbCommand)
        {
            if (dbCommand == null)
            {
                return;
            }

            if (!this.IsAdvancedDataSource)
            {
                return;
            }

            // The template still holds {TABLE-PREFIX}, {REPOSITORY}, {VERSION-FILTER}, {DELETED},
            // {MAX-VERSION} and {REPOSITORYEXISTS} for the later steps.
            var sql = "select c.ID, c.Data, c.SecurityGroup {ATTACHMENT-COUNT}{TODO-OPEN-COUNT}{HANDBOOK-COUNT} from {TABLE-PREFIX}Connections c{REPOSITORY}{VERSION-FILTER};{DELETED}{MAX-VERSION}{REPOSITORYEXISTS}";
            sql = sql.Replace("{ATTACHMENT-COUNT}", this.SupportAttachmentCount ? ", c.AttachmentCount, c.AttachmentPrivateCount" : string.Empty);
            sql = sql.Replace("{TODO-OPEN-COUNT}", this.SupportTodoOpenCount ? ", c.TodoOpenCount" : string.Empty);
            sql = sql.Replace("{HANDBOOK-COUNT}", this.SupportHandbookCount ? ", c.HandbookCount" : string.Empty);

            dbCommand.CommandText = sql;
        }

        /// <summary>
        /// With caching on and not all entries, this limits the main query to rows newer than the
        /// cached version. It also adds the deleted-rows and max-version queries as extra result
        /// sets. Otherwise those three slots are blanked.
        /// </summary>
        private void InjectIntelligentCacheSql(IDbCommand dbCommand, ref string filterPrefix, bool allEntries = false)
        {
            if (dbCommand == null)
            {
                return;
            }

            if (!this.IsAdvancedDataSource)
            {
                return;
            }

            // The cached version comes from the previous load's ReadCacheVersion result.
            if (this.CachingEnabled && !allEntries)
            {
                var repositoryHistory = this.Security != null && this.Security.IsRepositorySupported ? ", ch.RepositoryID" : string.Empty;
                var deleted = $"SELECT ch.ConnectionID as ID, ch.ConnectionType, ch.SecurityGroup, ch.GroupName{repositoryHistory} FROM {this.SQLTablePrefix}ConnectionHistory ch WHERE ch.Version > @VersionDeleted AND ((ch.HistoryType = 'D'{"{REPOSITORY}"}));";

                var version = this.ConvertVersionFromBytes(this.ConnectionCacheVersion);
                this.AddParameterIfMissing(dbCommand, "@Version", version);
                // On a first load (version equal to MinVersion) @VersionDeleted is MaxVersion, so
                // no history row qualifies and nothing is reported deleted; later loads use the
                // cached version for both filters.
                this.AddParameterIfMissing(dbCommand, "@VersionDeleted", this.VersionEqual(MinVersion) ? this.ConvertVersionFromBytes(MaxVersion) : version);

                // Uses filterPrefix, which is " AND " when the repository filter already opened a
                // WHERE clause and " WHERE " otherwise.
                var s = dbCommand.CommandText.Replace("{VERSION-FILTER}", filterPrefix + "c.Version > @Version");
                s = s.Replace("{MAX-VERSION}", this.SQLMaxVersion);
                s = s.Replace("{DELETED}", deleted);
                dbCommand.CommandText = s;
                filterPrefix = " AND ";
            }
            else
            {
                var s = dbCommand.CommandText.Replace("{VERSION-FILTER}", string.Empty);
                s = s.Replace("{DELETED}", string.Empty);
                s = s.Replace("{MAX-VERSION}", string.Empty);
                dbCommand.CommandText = s;
            }
        }

        /// <summary>
        /// Fills {REPOSITORYEXISTS} with a query for the current vault's row, which ReadRepository
        /// reads last; without repository support or for all entries the slot is blanked.
        /// </summary>
        private void InjectRepositoryExistsSql(IDbCommand dbCommand, bool allEntries = false)
        {
            if (dbCommand == null)
            {
                return;
            }

            if (!this.IsAdvancedDataSource)
            {
                return;
            }

            if (this.Security == null || !this.Security.IsRepositorySupported || allEntries)
            {
                dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORYEXISTS}", string.Empty);
                return;
            }

            string sql;

            // The private-vault query returns the same six columns as the repository query, with
            // NULL or fixed values for those UserSecurity lacks, so
            // RepositoryEntity.FromDataReader reads both alike.
            if (this.PrivateVaultMode)
            {
                sql = String.Format(@"SELECT ID, Name, NULL AS ImageBytes, NULL AS ImageName, 1 AS IsAllowedOffline, NULL AS RepositorySettings FROM {0}UserSecurity WHERE ID = @RepositoryID;", SQLTablePrefix);
            }
            else
            {
                sql = String.Format(@"SELECT ID, Name, ImageBytes, ImageName, IsAllowedOffline, RepositorySettings FROM {0}Repository WHERE ID = @RepositoryID;", SQLTablePrefix);
            }

            dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORYEXISTS}", sql);
            this.AddParameterIfMissing(dbCommand, "@RepositoryID", this.GetGuidValue(this.RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID));
        }

        /// <summary>
        /// Positional version of the repository filter used for one explicit repository; it does
        /// not include the global repository or moved rows.
        /// </summary>
        private void InjectRepositoryFilter(IDbCommand dbCommand, ref string filterPrefix, Guid repositoryID)
        {
            if (dbCommand == null)
            {
                return;
            }

            if (!this.IsAdvancedDataSource)
            {
                return;
            }

            if (this.Security == null || !this.Security.IsRepositorySupported)
            {
                dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", string.Empty);
                return;
            }

            // The two AddParameter calls must stay in this order, e.g. "ISNULL(c.RepositoryID, ?)
            // = ?" becomes "ISNULL(c.RepositoryID, @DefaultRepositoryID) = @RepositoryID".
            dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", filterPrefix + $"{this.SQLIsNullSyntax}(c.RepositoryID, ?) = ?");
            this.AddParameter(dbCommand, "@DefaultRepositoryID", this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID));
            this.AddParameter(dbCommand, "@RepositoryID", this.GetGuidValue(repositoryID, ConnectionDefinitionManager.DefaultRepositoryID));
            filterPrefix = " and ";
        }

        /// <summary>
        /// Inserts a new roaming setting row with creation audit data.
        /// </summary>
        private void InsertRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data, Guid userID)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                IDbDataParameter[] parameters =
                {
                    this.CreateParameter("@UserID", this.GetGuidValue(userID)),
                    this.CreateParameter("@SettingType", (int)settingType),
                    this.CreateParameter("@Setting", data),
                    this.CreateParameter("@CacheID", cacheId),
                    this.CreateParameter("@CreationDate", DateTime.UtcNow),
                    this.CreateParameter("@CreatedByUserName", SecurityManager.CurrentWindowsUserName),
                    this.CreateParameter("@CreatedByLoggedUserName", SecurityManager.CurrentLoggedUserName)
                };

                this.ExecuteNonQuery(
                    $"INSERT INTO {this.SQLTablePrefix}UserRoamingSettings (UserID, SettingType, Setting, CacheID, CreationDate, CreatedByUserName, CreatedByLoggedUserName) values (?, ?, ?, ?, ?, ?, ?)",
                    parameters);
            }
        }

        /// <summary>
        /// Logs how many live and deleted entries were fetched. result holds both, since the
        /// deleted placeholders are added before decryption appends the live ones, so the live
        /// count is result.Count - deleteCount, e.g. 12 entries with 2 deletions log "Fetched 10
        /// sessions".
        /// </summary>
        private void LogGetConnectionsResult(int deleteCount, List<Connection> result)
        {
            if (RunMultiThreaded)
            {
                ConnectionManager.LogConnectionCacheInfo(this);
            }

            // Written at Threading profiler level whatever RunMultiThreaded is.
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Fetched {result.Count - deleteCount} sessions"), ProfilerLevel.Threading);

            if (RunMultiThreaded)
            {
                if (this.CachingEnabled)
                {
                    BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Fetched {deleteCount} removed sessions"), ProfilerLevel.Threading);
                }
            }
        }

        /// <summary>
        /// Reads the max row version from the next result set, or from the current one when
        /// readNextResult is false. It returns MinVersion when caching is off, on an empty set or
        /// on NULL.
        /// </summary>
        private byte[] ReadCacheVersion(IDataReader dataReader, bool readNextResult = true)
        {
            if (dataReader == null)
            {
                return MinVersion;
            }

            if (!this.CachingEnabled)
            {
                return MinVersion;
            }

            // With caching off it returns before moving the reader, which matches the command
            // having no max-version result set in that case.
            if (!readNextResult || dataReader.NextResult())
            {
                if (dataReader.Read())
                {
                    // No cache specific version found.
                    if (dataReader[0] == DBNull.Value)
                    {
                        return MinVersion;
                    }

                    return this.ConvertVersionToBytes(dataReader[0]);
                }
            }

            return MinVersion;
        }

        /// <summary>
        /// Executes the load command and reads its result sets in the order
        /// CreateGetConnectionsCommand built them. The out values start as an empty result,
        /// MinVersion, zero deletions and no repository, so a null command returns cleanly.
        /// </summary>
        private List<DatabaseConnectionInformation> ReadConnections(IDbCommand dbCommand, out List<Connection> result, out byte[] cacheVersion, out int deleteCount, out Entities.RepositoryEntity repository)
        {
            deleteCount = 0;
            result = new List<Connection>();
            cacheVersion = MinVersion;
            repository = null;

            var settings = new List<DatabaseConnectionInformation>();

            if (dbCommand == null)
            {
                return settings;
            }

            // SplitCommands decides whether the batch runs as one reader or several commands.
            var cmds = this.SplitCommands(dbCommand).ToList();

            // Single batch: each Read* helper moves to the next result set itself;
            // ReadDeleteConnections and ReadCacheVersion do nothing without caching, so
            // ReadRepository still reaches the right set.
            if (cmds.Count == 1)
            {
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    this.ReadConnections(dataReader, settings);

                    // deleteCount is taken right after the deleted rows are read, before
                    // decryption adds live connections to result.
                    if (this.CachingEnabled)
                    {
                        this.ReadDeleteConnections(dataReader, result);
                        deleteCount = result.Count;
                    }

                    cacheVersion = this.ReadCacheVersion(dataReader);
                    repository = this.ReadRepository(dataReader);
                }

                return settings;
            }

            {
                // Split path: each command is read with readNextResult false because its reader
                // starts on its own result set, and each command is removed once used.
                using (var dataReader = cmds.First().ExecuteReader())
                {
                    this.ReadConnections(dataReader, settings);
                }

                cmds.RemoveAt(0);
            }

            // The deleted-rows and version commands exist only when caching is on, so without
            // caching the next command is the repository query.
            if (this.CachingEnabled && cmds.Count > 0)
            {
                using (var dataReader = cmds.First().ExecuteReader())
                {
                    this.ReadDeleteConnections(dataReader, result, false);
                    deleteCount = result.Count;
                    cmds.RemoveAt(0);
                }
            }

            if (this.CachingEnabled && cmds.Count > 0)
            {
                using (var dataReader = cmds.First().ExecuteReader())
                {
                    cacheVersion = this.ReadCacheVersion(dataReader, false);
                    cmds.RemoveAt(0);
                }
            }

            // Whatever remains is taken as the repository query.
            if (cmds.Count > 0)
            {
                using (var dataReader = cmds.First().ExecuteReader())
                {
                    repository = this.ReadRepository(dataReader, false);
                    cmds.RemoveAt(0);
                }
            }

            return settings;
        }

        /// <summary>
        /// Turns each row into a DatabaseConnectionInformation holding the raw encrypted value and
        /// the optional counters. Ordinals are resolved once before the loop; a column missing from
        /// the query makes GetOrdinal throw.
        /// </summary>
        private void ReadConnections(IDataReader dataReader, List<DatabaseConnectionInformation> items)
        {
            if (dataReader == null)
            {
                return;
            }

            if (items == null)
            {
                return;
            }

            using (DebugStopwatchManager.Create("Reading connections from database"))
            {
                var idOrdinal = dataReader.GetOrdinal("ID");
                var dataOrdinal = dataReader.GetOrdinal("Data");
                var attachmentOrdinal = this.SupportAttachmentCount ? dataReader.GetOrdinal("AttachmentCount") : -1;
                var attachmentPrivateOrdinal = this.SupportAttachmentCount ? dataReader.GetOrdinal("AttachmentPrivateCount") : -1;
                var todoOrdinal = this.SupportTodoOpenCount ? dataReader.GetOrdinal("TodoOpenCount") : -1;
                var handbookOrdinal = this.SupportHandbookCount ? dataReader.GetOrdinal("HandbookCount") : -1;

                var securityGroupOrdinal = this.IsAdvancedDataSource ? dataReader.GetOrdinal("SecurityGroup") : -1;

                var engine = this.Engine;

                while (dataReader.Read())
                {
                    var connectionInfo = new DatabaseConnectionInformation()
                    {
                        ConnectionID = ReadGuid(dataReader, idOrdinal),
                        Engine = engine
                    };

                    string value;
                    try
                    {
                        // A Data value that cannot be read as a string, such as NULL, is logged
                        // and the row skipped.
                        value = dataReader.GetString(dataOrdinal);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex, false, true);
                        continue;
                    }

                    // The byte-order mark is removed before decryption and parsing.
                    connectionInfo.Value = SerializationManager.RemoveBOM(value);

                    if (this.SupportAttachmentCount)
                    {
                        connectionInfo.AttachmentCount = ReadInt(dataReader, attachmentOrdinal);
                        connectionInfo.AttachmentPrivateCount = ReadInt(dataReader, attachmentPrivateOrdinal);
                    }

                    if (this.SupportTodoOpenCount)
                    {
                        connectionInfo.TodoOpenCount = ReadInt(dataReader, todoOrdinal);
                    }

                    if (this.SupportHandbookCount)
                    {
                        connectionInfo.HandbookCount = ReadInt(dataReader, handbookOrdinal);
                    }

                    if (this.IsAdvancedDataSource)
                    {
                        connectionInfo.SecurityGroup = ReadNullGuid(dataReader, securityGroupOrdinal);
                    }

                    items.Add(connectionInfo);
                }
            }
        }

        /// <summary>
        /// Builds placeholder Connection objects flagged DeleteLocalOnly for history rows of type
        /// 'D' or 'M', so the local cache drops them; rows in the global repository are marked
        /// SharedTemplate.
        /// </summary>
        private void ReadDeleteConnections(IDataReader dataReader, List<Connection> result, bool readNextResult = true)
        {
            if (dataReader == null)
            {
                return;
            }

            if (result == null)
            {
                return;
            }

            if (!this.CachingEnabled)
            {
                return;
            }

            // Same rule as ReadCacheVersion: false readNextResult means the reader is already on
            // this result set.
            if (!readNextResult || dataReader.NextResult())
            {
                var securityGroupOrdinal = dataReader.GetOrdinal("SecurityGroup");
                var idOrdinal = dataReader.GetOrdinal("ID");
                var connectionTypeOrdinal = dataReader.GetOrdinal("ConnectionType");
                var groupNameOrdinal = dataReader.GetOrdinal("GroupName");
                // TryGetOrdinal is used because ch.RepositoryID is selected only with repository
                // support; a negative value means the column is absent.
                var repoIdOrdinal = dataReader.TryGetOrdinal("RepositoryID");

                while (dataReader.Read())
                {
                    var securityGroup = ReadNullGuid(dataReader, securityGroupOrdinal);
                    // Only ID, type, group and security group are known for a deleted row.
                    var cnx = new Connection()
                    {
                        ID = ReadGuid(dataReader, idOrdinal),
                        IntelligentCacheAction = IntelligentCacheAction.DeleteLocalOnly,
                        ConnectionType = (ConnectionType)ReadInt(dataReader, connectionTypeOrdinal),
                        Group = ReadNullString(dataReader, groupNameOrdinal)
                    };

                    if (securityGroup != null)
                    {
                        cnx.SecurityGroup = securityGroup.Value;
                    }

                    // Only the global repository is acted on; other repository IDs are not
                    // recorded on the placeholder.
                    if (repoIdOrdinal >= 0)
                    {
                        var repoID = ReadNullGuid(dataReader, repoIdOrdinal);
                        if (repoID.HasValue && repoID.Value == RepositoryManager.GlobalRepositoryID)
                        {
                            cnx.SharedTemplate = true;
                        }
                    }

                    result.Add(cnx);
                }
            }
        }

        /// <summary>
        /// Writes the overrides and a cache ID to the current user's account row in a transaction;
        /// a failure rolls back, logs and shows a validation message.
        /// </summary>
        private void UpdateUserOverrides(string content)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var sql = @"update {0}UserAccount set ConnectionOverrides = ?, ConnectionOverridesCacheID = ? where ID = ?;";
                    sql = string.Format(sql, this.SQLTablePrefix);

                    // The cache ID is the 32-bit hash of the content as text; empty content stores
                    // NULL in both columns.
                    var cacheID = string.IsNullOrEmpty(content) ? null : StringUtils.GetHashCode32(content).ToString();

                    var parameters = new List<IDbDataParameter>
                    {
                        this.CreateParameter("@ConnectionOverrides", !string.IsNullOrEmpty(content) ? content : DBNull.Value),
                        this.CreateParameter("@ConnectionOverridesCacheID", !string.IsNullOrEmpty(cacheID) ? cacheID : DBNull.Value),
                        this.CreateParameter("@ID", this.GetGuidValue(SecurityManager.UserInfoID)),
                    };

                    this.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
                    dbTransaction.Commit();
                }
                catch (Exception ex)
                {
                    this.Rollback(dbTransaction);
                    LogManager.LogError(ex);
                    UIManager.ShowValidationMessage(MsgResources.UnableToSaveConnectionOverridesCrLfCrLf + ex.Message);
                }
            }
        }

        /// <summary>
        /// Overwrites the stored setting and cache ID for the user and type and records who changed
        /// it.
        /// </summary>
        private void UpdateUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data, Guid userID)
        {
            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                var sql = @"update UserRoamingSettings set Setting = ?, CacheID = ?, ModifiedUserName = ?, ModifiedLoggedUserName =? where UserID = ? AND SettingType = ?";

                var parameters = new List<IDbDataParameter>();

                parameters.Add(this.CreateParameter("@Setting", data));
                parameters.Add(this.CreateParameter("@CacheID", cacheId));
                parameters.Add(this.CreateParameter("@ModifiedUserName", ToDBString(SecurityManager.CurrentWindowsUserName, 256)));
                parameters.Add(this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256)));
                parameters.Add(this.CreateParameter("@UserID", this.GetGuidValue(userID)));
                parameters.Add(this.CreateParameter("@SettingType", (int)settingType));

                this.ExecuteNonQuery(sql, parameters.ToArray());
            }
        }

        /// <summary>
        /// Returns whether an item ended up usable. Single-threaded loads decrypt and deserialize
        /// every item here; multi-threaded loads only retry items the bulk pass left without a
        /// Connection.
        /// </summary>
        private bool VerifyDecryptAndDesrializeConnections(DatabaseConnectionInformation connectionInfoThread)
        {
            // A multi-threaded item that already has a Connection is accepted without more work.
            if (!RunMultiThreaded || connectionInfoThread.Connection == null)
            {
                var logGuid = connectionInfoThread.Connection == null && OptionManager.Options.IsDebugLevel(DebugLevel.Threading);

                // An empty Data after decryption means decryption failed and the item is rejected
                // before deserializing.
                connectionInfoThread.DecryptData(this);

                if (logGuid)
                {
                    LogManager.LogDebug($"Decrypt trying again... {(string.IsNullOrEmpty(connectionInfoThread.Data) ? "failed" : "worked")}", DebugLevel.Threading);
                }

                if (string.IsNullOrEmpty(connectionInfoThread.Data))
                {
                    return false;
                }

                connectionInfoThread.DeserializeData();

                if (logGuid)
                {
                    LogManager.LogDebug($"Deserialize trying again... {(connectionInfoThread.Connection == null ? "failed" : "worked")}", DebugLevel.Threading);
                }

                if (connectionInfoThread.Connection == null)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Supplied by each subclass; CreateDbConnection passes it through InjectConnectionString
        /// before use.
        /// </summary>
        public abstract string ConnectionString { get; }

        [DefaultValue("")]
        public string AdvancedParameters
        {
            // Normalizes CRLF and CR to LF on every read, e.g. "A=1\r\nB=2\rC=3" gives
            // "A=1\nB=2\nC=3", so InjectAdvancedSettings can split on "\n" only.
            get
            {
                if (string.IsNullOrEmpty(this.advancedParameters))
                {
                    return string.Empty;
                }
                else
                {
                    return StringUtils.NullToEmpty(this.advancedParameters).Replace("\r\n", "\n").Replace("\r", "\n");
                }
            }
            set
            {
                this.advancedParameters = value;
            }
        }

        [DefaultValue(false)]
        public bool AllowBetaDatabaseUpgrade { get; set; }

        public bool AllowNonUpgradedDataSource => OptionManager.Options.AllowNonUpgradedDataSource;

        /// <summary>
        /// Intelligent caching reads IntelligentCacheID; every other caching type reads
        /// ConnectionCacheID.
        /// </summary>
        public string CacheFieldName => this.SessionCachingType != SessionCachingType.IntelligentCache ? CONNECTIONCACHEID : INTELLIGENTCACHEID;

        /// <summary>
        /// Caching also requires read-only offline use to be allowed for this data source.
        /// </summary>
        public override bool CachingEnabled => base.CachingEnabled && OfflineManager.AllowOffline(this, OfflineMode.ReadOnly);

        /// <summary>
        /// DefaultValue only affects serialization and designers; the auto-property itself starts
        /// at 0, which PrepareDbCommand treats as no override.
        /// </summary>
        [DefaultValue(60)]
        public int CommandTimeout { get; set; }

        /// <summary>
        /// XmlIgnore keeps the session credentials out of the serialized data source.
        /// </summary>
        [XmlIgnore]
        public string ConnectionDomain { get; set; }

        [XmlIgnore]
        public SecureString ConnectionPassword { get; set; }

        [XmlIgnore]
        public string ConnectionUserName { get; set; }

        public string CurrentLoggedUserName => SecurityManager.CurrentLoggedUserName;

        /// <summary>
        /// Estimates server UTC time. A stored offset per data source ID is applied to local time,
        /// and offline mode uses local time. Otherwise the server is queried once and the
        /// local-minus-server offset stored, e.g. local 12:00:05 and server 12:00:00 store 5 s, so
        /// later local 13:00:05 gives 13:00:00.
        /// </summary>
        public override DateTime CurrentUtcTime
        {
            get
            {
                var offset = SystemEventsManager.GetTimeOffset(this.ID);
                if (offset.HasValue)
                {
                    return DateTime.UtcNow - offset.Value;
                }

                if (OfflineManager.IsOffline)
                {
                    return DateTime.UtcNow;
                }

                // Local time is taken before the query, so the query's round trip time ends up in
                // the stored offset.
                var local = DateTime.UtcNow;
                var serverUtcTime = this.ExecuteScalar<DateTime>("SELECT " + this.SQLGetUtcDate);

                SystemEventsManager.SetTimeOffset(this.ID, local - serverUtcTime);
                return serverUtcTime;
            }
        }

        public virtual string Database { get; set; }

        /// <summary>
        /// Before the database can be queried, the version comes from the offline engine.
        /// </summary>
        public override int DatabaseVersion => this.ReadyToQueryDatabase ? base.DatabaseVersion : this.OfflineEngine.DatabaseVersion;

        /// <summary>
        /// Exposes the plain DB login password while only the encoded SafeDBLoginPassword is
        /// serialized; both directions use Key(), and an empty value stays empty.
        /// </summary>
        [XmlIgnore]
        public string DBLoginPassword
        {
            get
            {
                return string.IsNullOrEmpty(this.SafeDBLoginPassword) ? string.Empty : UnsafeEncryptionManager.Deobfuscate(this.SafeDBLoginPassword, Key());
            }
            set
            {
                this.SafeDBLoginPassword = string.IsNullOrEmpty(value) ? string.Empty : UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        public string DBLoginUserName { get; set; }

        /// <summary>
        /// Access requests need both a user name and a password in the current session.
        /// </summary>
        public override bool IsAccessRequestReady => this.HasValidatedCredentials;

        public override bool IsAccessRequestSupported => true;

        public bool IsAdministrator => SecurityManager.IsAdministrator;

        public override bool IsAuthenticateSupported => true;

        public bool IsDebug => OptionManager.Options.IsDebugLevel(DebugLevel.Debug);

        public bool IsDevelopmentComputer => SystemManager.IsDevelopmentComputer;

        public virtual bool IsOriginalRepositoryIDSupported => false;

        /// <summary>
        /// In private-vault mode readiness is the parent data source's; the setter reads
        /// PrivateVaultDataSource and discards it, so that getter runs before the flag changes.
        /// </summary>
        [XmlIgnore]
        public override bool IsReady
        {
            get
            {
                if (this.PrivateVaultMode && this.PrivateVaultParentDataSource != null)
                {
                    return this.PrivateVaultParentDataSource.IsReady;
                }

                return base.IsReady;
            }
            set
            {
                if (this.PrivateVaultMode)
                {
                    // The discard only forces the property getter to run.
                    var _ = this.PrivateVaultDataSource;
                }
                base.IsReady = value;
            }
        }

        public virtual bool IsSystemAdministrator => false;

        public virtual int MaxUpgradeRetry => 0;

        public string SafeDBLoginPassword { get; set; }

        public virtual ServerType ServerType { get; }

        [XmlIgnore]
        public bool SilentUpdate { get; set; }

        /// <summary>
        /// Prepended to every table name in this class; empty by default.
        /// </summary>
        public virtual string SQLTablePrefix => String.Empty;

        [XmlIgnore]
        public int StopAtStep { get; set; }

        public override bool SupportOfflineMode => true;

        public virtual bool SupportResetConnectionHistorySQL => false;

        public virtual bool SupportStoredDataSourceSettings => true;

        [DefaultValue(false)]
        public virtual bool UseDBLogin { get; set; }

        [DefaultValue(false)]
        public virtual bool UserNameEditable { get; set; }

        /// <summary>
        /// Refreshed from IsReadyToQueryDatabase on each CreateDbConnection(bool, int?) call.
        /// </summary>
        [XmlIgnore]
        internal bool ReadyToQueryDatabase { get; set; }

        internal virtual string SQLGetUtcDate => "GETUTCDATE()";

        /// <summary>
        /// Empty by default, which turns "{0}(a, b)" into the plain "(a, b)"; dialects supply their
        /// null-coalescing function name.
        /// </summary>
        internal virtual string SQLIsNullSyntax => string.Empty;

        internal virtual string SQLNewGuid => "NEWID()";

        internal virtual string SQLVariableDeclare => "DECLARE";

        protected virtual string SQLConcatSeparator => "+";

        /// <summary>
        /// Two columns: the highest row version visible to this vault (over Connections and
        /// ConnectionHistory) and the server's current version. The repository form uses named
        /// parameters that callers must supply: GetMaxSessionVersion passes them directly, and the
        /// load command gets them from InjectRepositorySql.
        /// </summary>
        protected virtual string SQLMaxVersion
        {
            get
            {
                if (!this.Security.IsRepositorySupported)
                {
                    return $@"select max(Version), {this.SQLServerCurrentVersion} from (
    select max(c.Version) as Version from {this.SQLTablePrefix}Connections c{string.Empty}
    union all
    select max(c.Version) as Version from {this.SQLTablePrefix}ConnectionHistory c{string.Empty}
) a;";
                }

                // The third union branch includes history rows moved out of this vault, so a move
                // raises the version seen here.
                return $@"select max(Version), {this.SQLServerCurrentVersion} from (
    select max(c.Version) as Version from {this.SQLTablePrefix}Connections c{$@" where  {this.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) in (@RepositoryID, @GlobalRepositoryID)"}
    union all
    select max(c.Version) as Version from {this.SQLTablePrefix}ConnectionHistory c{$@" where {this.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) in (@RepositoryID, @GlobalRepositoryID)
    union all
    select max(c.Version) as Version from {this.SQLTablePrefix}ConnectionHistory c where {this.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) <> @RepositoryID and HistoryType = 'M'"}
) a;";
            }
        }

        /// <summary>
        /// Both values must be present; ResetCredentialCache and BeforeLogoff clear them.
        /// </summary>
        protected bool HasValidatedCredentials => !StringUtils.IsNullOrEmpty(this.ConnectionPassword) && !String.IsNullOrEmpty(this.ConnectionUserName);

        /// <summary>
        /// SQL Server's current database rowversion counter, compared in GetMaxSessionVersion
        /// against the highest stored row version.
        /// </summary>
        protected virtual string SQLServerCurrentVersion => "@@DBTS";

        /// <summary>
        /// These flags decide both which count columns InjectAdvancedDataSourceSql selects and
        /// which ordinals ReadConnections reads, so a subclass must keep them consistent with its
        /// schema.
        /// </summary>
        protected virtual bool SupportAttachmentCount => false;

        protected virtual bool SupportHandbookCount => false;

        protected virtual bool SupportTodoOpenCount => false;
        /// <summary>
        /// Multi-threaded loading is on unless the DisableMultiThreadLoading option is set.
        /// </summary>
        private static bool RunMultiThreaded => !OptionManager.Options.DisableMultiThreadLoading;

        #endregion
    }
}
