/*
 * Records per-connection states (check-out, lock-edit and mark-as-closed) as rows of a
 * ConnectionState table in the shared database that the parent DatabaseConnectionDataSource
 * reaches. Each public operation first passes the same gates: the sub data source is supported,
 * the data source settings allow connection states, and the application is not offline. If any
 * gate fails, it returns false or null without touching the database. Writes insert one row per
 * state; releases delete rows by connection and state. Single lookups return the newest matching
 * row. GetAllConnectionStates first purges expired or month-old rows on the same database
 * connection and then reads the repository's states.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Gets all database access from Parent through the DataSource property, which is null when
    /// Parent is not a DatabaseConnectionDataSource.
    /// </summary>
    public class DatabaseStateSubDataSource : StateSubDataSource
    {
        #region Variables

        /// <summary>
        /// {0} takes the table prefix through String.Format. The eleven ? placeholders are bound by
        /// position, so the parameter array in CheckOut must list its values in exactly this column
        /// order.
        /// </summary>
        private const string QUERY_ConnectionStateInsert = "INSERT INTO {0}ConnectionState (ID, ConnectionID, RepositoryID, UserID, State, Comment, ExpirationDate, MachineName, CreationDate, CreationUsername, CreationLoggedUserName) " +
                                                            "VALUES (?,?,?,?,?,?,?,?,?,?,?)";

        /// <summary>
        /// Same as the check-out insert without the Comment column, leaving ten positional
        /// placeholders that are filled in LockEdit's parameter order.
        /// </summary>
        private const string QUERY_ConnectionStateLockEditInsert = "INSERT INTO {0}ConnectionState (ID, ConnectionID, RepositoryID, UserID, State, ExpirationDate, MachineName, CreationDate, CreationUsername, CreationLoggedUserName) " +
                                                                    "VALUES (?,?,?,?,?,?,?,?,?,?)";

        /// <summary>
        /// {1} and {2} are inlined SQL expressions, not parameters: the database's current UTC time
        /// and that time minus 30 days, so this purge uses the server clock. A row whose
        /// ExpirationDate is null can only be removed by the CreationDate test, because a
        /// comparison with null never matches.
        /// </summary>
        private const string QUERY_ConnectionStateDeleted = "delete from {0}ConnectionState " +
                                                            "where ExpirationDate < {1} or CreationDate < {2};";

        /// <summary>
        /// Ordering by ID, which inserts fill from Guid.NewGuid, gives a repeatable order that does
        /// not follow creation time.
        /// </summary>
        private const string QUERY_ConnectionStateGetAll = "select ConnectionID, UserID, State, ExpirationDate, MachineName\r\n" + 
                                                            "from {0}ConnectionState\r\n" +
                                                            "where RepositoryID = ?\r\n" + 
                                                            "order by ID";

        /// <summary>
        /// {SQL-TOP} and {SQL-LIMIT} are replaced by the dialect's one-row clause. Only CheckOut
        /// rows that have no expiration or have not yet expired match, and ordering by CreationDate
        /// descending makes the newest one win.
        /// </summary>
        private const string QUERY_ConnectionStateGetOneCheckOut = "select {SQL-TOP} ConnectionID, RepositoryID, UserID, State, Comment, ExpirationDate, MachineName, CreationDate, CreationUsername, CreationLoggedUserName\r\n" +
                                                                    "from {0}ConnectionState\r\n" +
                                                                    "where ConnectionID = ? and State = ? and (ExpirationDate is null or ExpirationDate > ?)\r\n" +
                                                                    "order by CreationDate desc\r\n" +
                                                                    "{SQL-LIMIT}";

        /// <summary>
        /// Same shape as the check-out lookup but without an expiration test, so a LockEdit row
        /// matches whether or not its ExpirationDate has passed, until it is purged or released.
        /// </summary>
        private const string QUERY_ConnectionStateGetOneLockEdit = "select {SQL-TOP} ConnectionID, RepositoryID, UserID, State, MachineName, CreationDate, CreationUsername, CreationLoggedUserName\r\n" +
                                                                    "from {0}ConnectionState\r\n" +
                                                                    "where ConnectionID = ? and State = ?\r\n" +
                                                                    "order by CreationDate desc\r\n" +
                                                                    "{SQL-LIMIT}";

        /// <summary>
        /// The UserID and MachineName filters limit the delete to rows left by the current user on
        /// this machine; rows from other users or machines survive.
        /// </summary>
        private const string QUERY_ConnectionStateMarkAsClosed = "delete from {0}ConnectionState\r\n" +
                                                                "where ConnectionID = ? and State = ? and UserID = ? and MachineName = ?";

        #endregion

        #region Properties

        private DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        #endregion
        #region Methods

        /// <summary>
        /// Deletes every CheckOut row of the connection, whoever created it; returns true only when
        /// at least one row was removed.
        /// </summary>
        public override bool CheckIn(Guid connectionID)
        {
            return this.ReleaseConnectionState(connectionID, ConnectionStateType.CheckOut);
        }

        public override bool CheckOut(Connection connection, string comment, DateTime? expirationDate)
        {
            // Each of these guards returns false before any SQL runs.
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            if (connection == null)
                return false;

            if (connection.ID == Guid.Empty)
                return false;

            // Any existing CheckOut row blocks a new one, whoever holds it. CheckOutExists ignores
            // ExpirationDate, so an expired check-out still blocks until the purge in
            // GetAllConnectionStates removes it.
            if (this.CheckOutExists(connection.ID))
                return false;

            // expirationDate may be null; the lookup query treats a null ExpirationDate as never
            // expiring. CreationDate is the client's UTC time.
            IDbDataParameter[] @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                DataSource.CreateParameter("@ConnectionID", connection.ID),
                DataSource.CreateParameter("@RepositoryID", RepositoryManager.RepositoryID),
                DataSource.CreateParameter("@UserID", SecurityManager.UserInfoID),
                DataSource.CreateParameter("@State", ConnectionStateType.CheckOut),
                DataSource.CreateParameter("@Comment", comment),
                DataSource.CreateParameter("@ExpirationDate", expirationDate),
                DataSource.CreateParameter("@MachineName", Environment.MachineName),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@CreationUsername", SecurityManager.CurrentWindowsUserName),
                DataSource.CreateParameter("@CreationLoggedUserName", SecurityManager.CurrentLoggedUserName),
            };

            string sql = String.Format(QUERY_ConnectionStateInsert, this.DataSource.SQLTablePrefix);
            // The affected-row count is ignored and this method catches nothing, so any error from
            // the insert reaches the caller; otherwise the result is true.
            this.DataSource.ExecuteNonQuery(sql, @params);

            return true;
        }

        /// <summary>
        /// Removes rows of every state type and every repository for the connection; returns true
        /// only when something was deleted.
        /// </summary>
        public override bool DeleteAllStatesFromConnection(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (this.DataSource == null)
                return false;

            IDbDataParameter[] @params =
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
            };

            string sql = String.Format("delete from {0}ConnectionState where ConnectionID = ?", this.DataSource.SQLTablePrefix);
            return this.DataSource.ExecuteNonQuery(sql, @params) > 0;
        }

        /// <summary>
        /// Returns null when a gate is closed; otherwise an array, which is empty when the
        /// repository has no states.
        /// </summary>
        public override ConnectionStateInformation[] GetAllConnectionStates()
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;

            if (OfflineManager.IsOffline)
                return null;

            var list = new List<ConnectionStateInformation>();

            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@RepositoryID", RepositoryManager.RepositoryID),
            };

            try
            {
                // The purge and the read share one opened connection, so expired rows are gone
                // before the reader runs.
                using (var connection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(connection);
                    // Example: with server time 12:00 UTC, rows that expired before 12:00 today or
                    // were created before 12:00 thirty days earlier are deleted. The parameter
                    // argument is null because both cutoffs are inlined SQL.
                    this.DataSource.ExecuteNonQuery(String.Format(QUERY_ConnectionStateDeleted, this.DataSource.SQLTablePrefix, this.DataSource.SQLGetUtcDate, this.DataSource.SQLGetDateAdd("day", -30, this.DataSource.SQLGetUtcDate)), connection, null);

                    using (IDataReader rdr = DataSource.ExecuteReader(String.Format(QUERY_ConnectionStateGetAll, DataSource.SQLTablePrefix), connection, parameters))
                    {
                        while (rdr.Read())
                        {
                            var info = new ConnectionStateInformation();
                            // Reader indexes follow the select list of
                            // QUERY_ConnectionStateGetAll: 0 ConnectionID, 1 UserID, 2 State, 3
                            // ExpirationDate, 4 MachineName.
                            info.ConnectionID = rdr.ReadGuid(0);
                            info.UserID = rdr.ReadGuid(1);
                            info.State = rdr.ReadEnum<ConnectionStateType>(2);
                            info.ExpirationDate = rdr.ReadNullableDateTime(3);
                            info.MachineName = rdr.ReadString(4);

                            list.Add(info);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the purge or the read are only logged at debug level, and the rows
                // read so far are still returned, so the caller can get a partial list.
                LogManager.LogDebug(e);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Looks up the newest unexpired check-out of a connection given as a string. The canRetry
        /// flag limits the retry below to one attempt.
        /// </summary>
        public override ConnectionStateInformationDetail GetCheckOut(string connectionID, bool canRetry = true)
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;

            if (OfflineManager.IsOffline)
                return null;

            if (String.IsNullOrEmpty(connectionID))
                return null;

            string sql = QUERY_ConnectionStateGetOneCheckOut;

            // The third value binds the ExpirationDate comparison. It uses the client's UTC clock,
            // whereas the purge uses the server's clock.
            var @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@State", ConnectionStateType.CheckOut),
                DataSource.CreateParameter("@DateTimeUtcNow", DateTime.UtcNow),
            };

            // The Replace calls must run before String.Format, because String.Format would throw a
            // FormatException on the non-numeric {SQL-TOP} and {SQL-LIMIT} items.
            sql = sql.Replace("{SQL-TOP}", this.DataSource.SQLTop(1)).Replace("{SQL-LIMIT}", this.DataSource.SQLLimit(1));

            try
            {
                using (var connection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(connection);

                    using (var rdr = DataSource.ExecuteReader(String.Format(sql, DataSource.SQLTablePrefix), connection, @params))
                    {
                        if (rdr.Read())
                        {
                            // A failure while mapping the row is logged at debug level, and the
                            // method then falls through to return null without retrying.
                            try
                            {
                                var info = new ConnectionStateInformationDetail();
                                info.ConnectionID = rdr.ReadGuid(0);
                                info.RepositoryID = rdr.ReadGuid(1);
                                info.UserID = rdr.ReadGuid(2);
                                info.State = rdr.ReadEnum<ConnectionStateType>(3);
                                info.Comment = rdr.ReadString(4);
                                info.ExpirationDate = rdr.ReadNullableDateTime(5);

                                info.MachineName = rdr.ReadString(6);
                                info.CreationDate = rdr.ReadDateTime(7);
                                info.CreationUsername = rdr.ReadString(8);
                                info.CreationLoggedUserName = rdr.ReadString(9);

                                return info;
                            }
                            catch (Exception e)
                            {
                                LogManager.LogDebug(e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Connection and query failures are retried once. The recursive call passes
                // canRetry as false, so a second failure is logged and null is returned.
                LogManager.LogError(e);

                if (canRetry)
                {
                    LogManager.LogError("Failed to get check out information. Retrying.");
                    return this.GetCheckOut(connectionID, false);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetCheckOut, connection and query errors are not caught here and reach the
        /// caller; only errors while mapping the row are logged and turned into null.
        /// </summary>
        public override ConnectionStateInformationDetail GetLockEdit(string connectionID)
        {
            if (!this.IsSupported)
                return null;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return null;

            if (OfflineManager.IsOffline)
                return null;

            if (String.IsNullOrEmpty(connectionID))
                return null;

            string sql = QUERY_ConnectionStateGetOneLockEdit;

            var @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@State", ConnectionStateType.LockEdit),
                DataSource.CreateParameter("@DateTimeUtcNow", DateTime.UtcNow),
            };

            sql = sql.Replace("{SQL-TOP}", this.DataSource.SQLTop(1)).Replace("{SQL-LIMIT}", this.DataSource.SQLLimit(1));

            using (var connection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);

                using (var rdr = DataSource.ExecuteReader(String.Format(sql, DataSource.SQLTablePrefix), connection, @params))
                {
                    if (rdr.Read())
                    {
                        try
                        {
                            var info = new ConnectionStateInformationDetail();
                            info.ConnectionID = rdr.ReadGuid(0);
                            info.RepositoryID = rdr.ReadGuid(1);
                            info.UserID = rdr.ReadGuid(2);
                            info.State = rdr.ReadEnum<ConnectionStateType>(3);

                            info.MachineName = rdr.ReadString(4);
                            info.CreationDate = rdr.ReadDateTime(5);
                            info.CreationUsername = rdr.ReadString(6);
                            info.CreationLoggedUserName = rdr.ReadString(7);

                            return info;
                        }
                        catch (Exception e)
                        {
                            LogManager.LogDebug(e);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts a new LockEdit row on every call without looking for an existing one;
        /// GetLockEdit then reports the newest. Returns false when a gate fails or the connection
        /// is a virtual folder whose group details are virtual.
        /// </summary>
        public override bool LockEdit(Connection connection)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            if (connection == null)
                return false;

            if (connection.ID == Guid.Empty)
                return false;

            if (connection.ConnectionType == ConnectionType.VirtualFolder && connection.GroupDetails.IsVirtual)
                return false;

            // Example: a lock taken at 09:00 UTC gets ExpirationDate 09:20. GetLockEdit ignores
            // this value, but the purge in GetAllConnectionStates deletes the row once the
            // server's UTC time passes it.
            DateTime overrideLockDt = DateTime.UtcNow.AddMinutes(20);

            IDbDataParameter[] @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                DataSource.CreateParameter("@ConnectionID", connection.ID),
                DataSource.CreateParameter("@RepositoryID", RepositoryManager.RepositoryID),
                DataSource.CreateParameter("@UserID", SecurityManager.UserInfoID),
                DataSource.CreateParameter("@State", ConnectionStateType.LockEdit),
                DataSource.CreateParameter("@ExpirationDate", overrideLockDt),
                DataSource.CreateParameter("@MachineName", Environment.MachineName),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@CreationUsername", SecurityManager.CurrentWindowsUserName),
                DataSource.CreateParameter("@CreationLoggedUserName", SecurityManager.CurrentLoggedUserName),
            };

            string sql = String.Format(QUERY_ConnectionStateLockEditInsert, this.DataSource.SQLTablePrefix);

            try
            {
                this.DataSource.ExecuteNonQuery(sql, @params);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // An SqlException that ErrorManager.IsSQLException matches to error number 547 is
                // reported as success. Any other SqlException is rethrown, and other exception
                // types are not caught here.
                if (ErrorManager.IsSQLException(ex, 547))
                {
                    return true;
                }
                throw;
            }

            return true;
        }

        /// <summary>
        /// Deletes the current user's MarkAsClosed rows from this machine. It returns true whenever
        /// the statement runs, even if no row matched.
        /// </summary>
        public override bool MarkAsClosed(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            IDbDataParameter[] @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@State", ConnectionStateType.MarkAsClosed),
                DataSource.CreateParameter("@UserID", SecurityManager.UserInfoID),
                DataSource.CreateParameter("@MachineName", Environment.MachineName),
            };

            string sql = String.Format(QUERY_ConnectionStateMarkAsClosed, this.DataSource.SQLTablePrefix);
            this.DataSource.ExecuteNonQuery(sql, @params);
            return true;
        }

        /// <summary>
        /// Unlike MarkAsClosed, removes the connection's MarkAsClosed rows for all users and
        /// machines, and its result reflects whether any row was deleted.
        /// </summary>
        public override bool MarkAsClosedRunnings(Guid connectionID)
        {
            return this.ReleaseConnectionState(connectionID, ConnectionStateType.MarkAsClosed);
        }

        /// <summary>
        /// Deletes every LockEdit row of the connection, including locks taken by other users.
        /// </summary>
        public override bool ReleaseLockEdit(Guid connectionID)
        {
            return this.ReleaseConnectionState(connectionID, ConnectionStateType.LockEdit);
        }

        /// <summary>
        /// Checks every CheckOut row of the connection, without filtering on expiration or
        /// repository. When a gate fails it returns false.
        /// </summary>
        protected virtual bool CheckOutExists(Guid connectionID)
        {
            if (!this.IsSupported)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@State", ConnectionStateType.CheckOut),
            };

            string sql = String.Format("select 1 from {0}ConnectionState where ConnectionID = ? and State = ?", this.DataSource.SQLTablePrefix);
            // The query yields 1 for any matching row, so a non-null scalar means a check-out
            // exists.
            return null != this.DataSource.ExecuteScalar<object>(sql, parameters);
        }

        /// <summary>
        /// Shared by CheckIn, MarkAsClosedRunnings and ReleaseLockEdit. It returns true only when
        /// the delete removed at least one row, and false when a gate fails or nothing matched.
        /// </summary>
        private bool ReleaseConnectionState(Guid connectionID, ConnectionStateType stateType)
        {
            if (!this.IsSupported)
                return false;

            if (!this.DataSource.Engine.DataSourceSettings.AllowConnectionStates)
                return false;

            if (OfflineManager.IsOffline)
                return false;

            if (connectionID == Guid.Empty)
                return false;

            if (this.DataSource == null)
                return false;

            IDbDataParameter[] @params = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@State", stateType),
            };

            string sql = String.Format("delete from {0}ConnectionState where ConnectionID = ? and State = ?", this.DataSource.SQLTablePrefix);

            return this.DataSource.ExecuteNonQuery(sql, @params) > 0;
        }

        #endregion
    }
}
