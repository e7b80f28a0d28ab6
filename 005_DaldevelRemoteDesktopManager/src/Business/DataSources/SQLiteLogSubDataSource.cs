/*
 * Stores and reads session logs and entry history in a SQLite database. Logged events (connection,
 * VPN, audit and macro) become ConnectionLog rows through one shared positional INSERT. Later
 * calls stamp close details onto those rows or edit their status, and filtered queries read them
 * back. Separate methods read, decrypt and prune saved versions in ConnectionHistory, and search
 * LogMessage. Every database call goes through DataSource, the parent cast to
 * SQLiteConnectionDataSource. Most members return an empty result or do nothing while
 * OfflineManager reports offline. The history deletes run inside their own transaction and also
 * replace DatabaseInfo.ConnectionCacheID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using System.Data.SqlClient;
using System.Data.Common;
using Mono.Data.Sqlite;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Fills in the SQLite-specific SQL for the abstract logging contract of
    /// DatabaseLogSubDataSource, whose protected InsertLog overloads it overrides one per kind of
    /// event.
    /// </summary>
    public class SQLiteLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// Column list shared by every InsertLog overload. The '?' placeholders are filled by
        /// position, so each overload builds its 29 parameters in exactly this column order. Adding
        /// or moving a column means changing the list here and all six parameter arrays together.
        /// </summary>
        private const string SQL_INSERT = @"INSERT INTO ConnectionLog (
            [ID]
           ,[Username]
           ,[MachineName]
           ,[Message]
           ,[MessageType]
           ,[ConnectionName]
           ,[ConnectionTypeName]
           ,[ConnectionID]
           ,[ConnectionUserName]
           ,[StartDateTime]
           ,[EndDateTime]
           ,[StartDateTimeUTC]
           ,[EndDateTimeUTC]
           ,[GroupName]
           ,[Comment]
           ,[LoggedUserName]
           ,[Prompt]
           ,[TicketNumber]
           ,[SecurityGroup]
           ,[Cost]
           ,[Data]
           ,[UserInfoID]
           ,[SupportClose]
           ,[CloseMode]
           ,[OpenMode]
           ,[HostName]
           ,[Application]
           ,[Version]
           ,[IsEmbedded]
)
 VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

        /// <summary>
        /// All three capabilities depend on the same edition check, so logging and version history
        /// are enabled or disabled together.
        /// </summary>
        public override bool IsSupported => RegistrationManager.IsEnterpriseEdition;
        public override bool IsVersionHistoryDeleteSupported => RegistrationManager.IsEnterpriseEdition;
        public override bool IsVersionHistorySupported => RegistrationManager.IsEnterpriseEdition;

        /// <summary>
        /// The 'as' cast yields null when the parent is another kind of data source, and every
        /// member below dereferences this property, so this class only works beneath a
        /// SQLiteConnectionDataSource.
        /// </summary>
        protected SQLiteConnectionDataSource DataSource => Parent as SQLiteConnectionDataSource;

        /// <summary>
        /// Returns false without touching the database when offline; otherwise it removes saved
        /// versions of live entries (every HistoryType except 'D') last modified on or before the
        /// date.
        /// </summary>
        public override bool DeleteEntryHistoryLegacy(DateTime date)
        {
            return InternalDeleteEntryHistory(date);
        }

        /// <summary>
        /// With no connection, history ID or date, InternalDeleteHistory purges deleted entries:
        /// their 'D' rows plus every other saved version of those same connections.
        /// </summary>
        public override void DeleteHistoryLegacy()
        {
            InternalDeleteHistory(null, null);
        }

        /// <summary>
        /// Only the connection criterion is set, so the built statement is "delete from
        /// ConnectionHistory where ConnectionID = ?" and it removes that connection's history of
        /// every type.
        /// </summary>
        public override void DeleteHistoryLegacy(Guid connectionID)
        {
            InternalDeleteHistory(connectionID, null);
        }

        /// <summary>
        /// Only the filter's ModifiedDate reaches the delete. With a date, the 'D' rows and the
        /// other versions of deleted connections that are at or before that date are removed.
        /// Without one, the full purge of deleted entries runs.
        /// </summary>
        public override bool DeleteHistory(DeleteHistoryFilter filter)
        {
            return InternalDeleteHistory(null, null, filter.ModifiedDate);
        }

        /// <summary>
        /// Connection and history ID together give "where ConnectionID = ? and ID = ?", removing a
        /// single saved version.
        /// </summary>
        public override void DeleteHistoryLegacy(Guid connectionID, int historyID, Guid historyUuid)
        {
            InternalDeleteHistory(connectionID, historyID);
        }

        /// <summary>
        /// The query has no placeholders, so no parameter array is passed.
        /// </summary>
        public override string[] GetGroupNames()
        {
            return DataSource.GetDataStrings("SELECT DISTINCT [GroupName] FROM ConnectionLog", null);
        }

        /// <summary>
        /// Returns an empty array when offline or when the query fails; the failure is logged, not
        /// thrown.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            if (OfflineManager.IsOffline) { return new ConnectionHistoryEntity[0]; }

            // The parameter name is only a label; the value binds to the single '?' by position.
            var dbParam = new List<IDbDataParameter>();
            dbParam.Add(DataSource.CreateParameter("@ConnectionID", connectionID));
            
            try
            {
                // Selects the summary columns only. The serialized Data column is read separately
                // by GetConnectionFromHistory.
                return LogConverterHelper.ToConnectionHistoryEntities(DataSource.GetData(@"select HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName from ConnectionHistory where ConnectionID = ?", dbParam.ToArray()));
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
                return new ConnectionHistoryEntity[0];
            }
        }

        /// <summary>
        /// Loads one saved version as a full Connection: it reads the Data text, decrypts it for
        /// this connection, then deserializes it. Returns null when offline, when no data is
        /// stored, or when any step fails.
        /// </summary>
        public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            if (OfflineManager.IsOffline) { return null; }

            // Added in the order of the WHERE clause (ID first, then ConnectionID) because the
            // placeholders are positional.
            var dbParam = new List<IDbDataParameter>();
            dbParam.Add(DataSource.CreateParameter("@ID", historyID));
            dbParam.Add(DataSource.CreateParameter("@ConnectionID", connectionID));

            try
            {
                string data = DataSource.ExecuteScalar<string>(@"select Data from ConnectionHistory where ID = ? and ConnectionID = ?", dbParam.ToArray());

                // A missing row and an empty Data value both end here, so the caller cannot tell
                // them apart.
                if (string.IsNullOrEmpty(data))
                {
                    return null;
                }

                // The stored text is encrypted per connection, so decryption must run before
                // deserialization. Both Parent and the connection ID go to the security provider.
                data = DataSource.Engine.SecurityProvider.Decrypt(Parent, connectionID, data);
                return (Connection)SerializationManager.LoadObjectFromString(data, typeof(Connection), false);
            }
            catch (Exception e)
            {
                // Logged silently, so a corrupt or undecryptable version yields null without
                // surfacing an error.
                LogManager.LogSilentError(e);
                return null;
            }
        }

        /// <summary>
        /// Lists saved entries whose HistoryType is 'D', the same marker the delete methods use for
        /// deleted entries. Returns an empty array when offline or on error.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            if (OfflineManager.IsOffline) { return new ConnectionHistoryEntity[0];}

            var dbParam = new List<IDbDataParameter>();
            dbParam.Add(DataSource.CreateParameter("@HistoryType", "D"));

            try
            {
                // Unlike GetHistory, this query also selects MetaData.
                return LogConverterHelper.ToConnectionHistoryEntities(DataSource.GetData(@"select HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, MetaData from ConnectionHistory where HistoryType = ?", dbParam.ToArray()));
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
                return new ConnectionHistoryEntity[0];
            }
        }

        /// <summary>
        /// Builds a WHERE clause from whichever filter fields are set. Each set field adds one
        /// predicate and one parameter in step, so the positional placeholders line up with the
        /// parameter list. Results are newest first by StartDateTime.
        /// </summary>
        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            if (OfflineManager.IsOffline) { return new ConnectionLogEntity[0];}

            var predicates = new List<string>();
            var dbParam = new List<IDbDataParameter>();

            if (filter.ConnectionID.HasValue)
            {
                predicates.Add(@"ConnectionID = ?");
                dbParam.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
            }

            // Both the local and the UTC date bounds compare against the start column, so a
            // session is selected by when it began, not by when it ended.
            if (filter.StartDate.HasValue)
            {
                predicates.Add(@"StartDateTime >= ?");
                dbParam.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
            }

            if (filter.EndDate.HasValue)
            {
                predicates.Add(@"StartDateTime <= ?");
                dbParam.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
            }

            if (filter.StartDateUTC.HasValue)
            {
                predicates.Add(@"StartDateTimeUTC >= ?");
                dbParam.Add(DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
            }

            if (filter.EndDateUTC.HasValue)
            {
                predicates.Add(@"StartDateTimeUTC <= ?");
                dbParam.Add(DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
            }

            // User, machine, connection and logged-user names must match exactly. The text fields
            // further down use LIKE with the value passed through LikeEscapeString.
            if (!string.IsNullOrEmpty(filter.UserName))
            {
                predicates.Add(@"UserName = ?");
                dbParam.Add(DataSource.CreateParameter("@UserName", filter.UserName));
            }

            if (!string.IsNullOrEmpty(filter.MachineName))
            {
                predicates.Add(@"MachineName = ?");
                dbParam.Add(DataSource.CreateParameter("@MachineName", filter.MachineName));
            }

            if (!string.IsNullOrEmpty(filter.ConnectionName))
            {
                predicates.Add(@"ConnectionName = ?");
                dbParam.Add(DataSource.CreateParameter("@ConnectionName", filter.ConnectionName));
            }

            if (!string.IsNullOrEmpty(filter.LoggedUserName))
            {
                predicates.Add(@"LoggedUserName = ?");
                dbParam.Add(DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
            }

            if (!string.IsNullOrEmpty(filter.GroupName))
            {
                predicates.Add(@"GroupName like ?");
                dbParam.Add(DataSource.CreateParameter("@GroupName", LikeEscapeString(filter.GroupName)));
            }

            if (!string.IsNullOrEmpty(filter.Message))
            {
                predicates.Add(@"Message like ?");
                dbParam.Add(DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message)));
            }

            if (!string.IsNullOrEmpty(filter.Comment))
            {
                predicates.Add(@"Comment like ?");
                dbParam.Add(DataSource.CreateParameter("@Comment", LikeEscapeString(filter.Comment)));
            }

            if (!string.IsNullOrEmpty(filter.Prompt))
            {
                predicates.Add(@"Prompt like ?");
                dbParam.Add(DataSource.CreateParameter("@Prompt", LikeEscapeString(filter.Prompt)));
            }

            if (!string.IsNullOrEmpty(filter.ClosePrompt))
            {
                predicates.Add(@"ClosePrompt like ?");
                dbParam.Add(DataSource.CreateParameter("@ClosePrompt", LikeEscapeString(filter.ClosePrompt)));
            }

            try
            {
                // An empty filter returns nothing instead of reading the whole table, so callers
                // must set at least one criterion to get rows.
                if (predicates.Count == 0) { return new ConnectionLogEntity[0]; }

                // Rows are sorted newest first.
                string query = @"SELECT * From ConnectionLog WHERE " + DatabaseConnectionDataSource.BuildPredicates(predicates) + @" ORDER BY StartDateTime DESC";

                return LogConverterHelper.ToConnectionLogEntities(DataSource.GetData(query, dbParam.ToArray()));
            }
            catch (Exception e)
            {
                // Query or conversion failures are logged and turned into an empty array.
                LogManager.LogError(e);
                return new ConnectionLogEntity[0];
            }
        }

        public override string[] GetMachineNames()
        {
            return DataSource.GetDataStrings("SELECT DISTINCT [MachineName] FROM ConnectionLog", null);
        }

        /// <summary>
        /// Finds sessions of one connection that are still open: closable (SupportClose = 1),
        /// logged as OpenConnection, with neither an end time nor a manual end time. Only sessions
        /// that started after the start of day seven days back are considered, so older unclosed
        /// rows never appear.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            if (OfflineManager.IsOffline) { return new ConnectionLogEntity[0]; }

            // Parameter order follows the placeholders: message type, connection ID, then the
            // start cutoff.
            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@MessageType", (int)ConnectionLogMessage.OpenConnection),
                                                DataSource.CreateParameter("@ConnectionID", connectionID),
                                                DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7)))
                                            };

            try
            {
                // The comparison is strict, so a session starting exactly at the cutoff is
                // excluded.
                return LogConverterHelper.ToConnectionLogEntities(DataSource.GetData("SELECT * From ConnectionLog WHERE SupportClose = 1 AND MessageType = ? AND ConnectionID = ? AND EndDateTime is null AND ManualEndDateTime is null AND StartDateTime > ? ORDER BY StartDateTime DESC", parameters));
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
                return new ConnectionLogEntity[0];
            }
        }

        /// <summary>
        /// Same open-session query as GetOpenedConnectionInfo, across all connections.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnections()
        {
            if (OfflineManager.IsOffline) { return new ConnectionLogEntity[0]; }

            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@MessageType", (int)ConnectionLogMessage.OpenConnection),
                                                DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7)))
                                            };

            try
            {
                return LogConverterHelper.ToConnectionLogEntities(DataSource.GetData("SELECT * From ConnectionLog WHERE SupportClose = 1 AND MessageType = ? AND EndDateTime is null AND ManualEndDateTime is null AND StartDateTime > ? ORDER BY StartDateTime DESC", parameters));
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
                // On error this returns null rather than an empty array, so callers must handle
                // null.
                return null;
            }
        }

        /// <summary>
        /// Searches LogMessage with optional category, type, user, text and date criteria. It uses
        /// named parameters, and query errors are not caught here. There is no offline check, and a
        /// null filter returns an empty array.
        /// </summary>
        public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            if (filter == null) { return new LogMessageEntity[0]; }

            var predicates = new List<string>();
            var dbParam = new List<IDbDataParameter>();

            if (filter.Category.HasValue)
            {
                predicates.Add("(category = @category)");
                // The parameter is created with a type (SqlDbType) and its value is assigned
                // afterwards.
                IDbDataParameter param = DataSource.CreateParameter("@category", SqlDbType.Int);
                param.Value = filter.Category.Value;
                dbParam.Add(param);
            }

            if (filter.MessageType.HasValue)
            {
                predicates.Add("(messageType = @messageType)");
                IDbDataParameter param = DataSource.CreateParameter("@messageType", SqlDbType.Int);
                param.Value = filter.MessageType.Value;
                dbParam.Add(param);
            }

            if (!string.IsNullOrEmpty(filter.UserName))
            {
                predicates.Add("(UserName like @UserName)");
                IDbDataParameter param = DataSource.CreateParameter("@UserName", SqlDbType.NVarChar);

                var userName = filter.UserName;

                // A value without any '%' is wrapped to a contains-match: "bob" becomes "%bob%". A
                // value that already has a '%' anywhere is used as written, so the caller controls
                // the pattern.
                if (!userName.Contains("%"))
                {
                    if (!userName.StartsWith("%")) { userName = "%" + userName; }
                    if (!userName.EndsWith("%")) { userName = userName + "%"; }
                }

                param.Value = userName;
                dbParam.Add(param);
            }

            if (!string.IsNullOrEmpty(filter.Text))
            {
                // A single @text parameter is referenced twice, so the text can match either the
                // message or the title.
                predicates.Add("(Message like @text or Title like @text)");
                IDbDataParameter param = DataSource.CreateParameter("@text", SqlDbType.NVarChar);

                var text = filter.Text;

                if (!text.Contains("%"))
                {
                    if (!text.StartsWith("%")) { text = "%" + text; }
                    if (!text.EndsWith("%")) { text = text + "%"; }
                }

                param.Value = text;
                dbParam.Add(param);
            }

            if (filter.FromDate.HasValue)
            {
                // With both bounds, the upper bound is pushed to the last millisecond of the
                // ToDate day. For example, a ToDate at midnight becomes 23:59:59.999 of that day,
                // which includes that whole day.
                if (filter.ToDate.HasValue)
                {
                    predicates.Add("(CreationDate between @fromDate and @toDate)");

                    IDbDataParameter param = DataSource.CreateParameter("@fromDate", SqlDbType.DateTime);
                    param.Value = filter.FromDate.Value;
                    dbParam.Add(param);

                    param = DataSource.CreateParameter("@toDate", SqlDbType.DateTime);
                    // The extension assumes ToDate carries no time part; a ToDate with a time
                    // still gains a full day.
                    param.Value = filter.ToDate.Value.AddDays(1).AddMilliseconds(-1);
                    dbParam.Add(param);
                }
                else
                {
                    predicates.Add("(CreationDate >= @fromDate)");

                    IDbDataParameter param = DataSource.CreateParameter("@fromDate", SqlDbType.DateTime);
                    param.Value = filter.FromDate.Value;
                    dbParam.Add(param);
                }
            }
            else if (filter.ToDate.HasValue)
            {
                // With only an upper bound, ToDate is used as given and not extended, so a
                // midnight value excludes the rest of that day.
                predicates.Add("(CreationDate <= @toDate)");

                IDbDataParameter param = DataSource.CreateParameter("@toDate", SqlDbType.DateTime);
                param.Value = filter.ToDate.Value;
                dbParam.Add(param);
            }

            // Without criteria, the whole table is returned.
            string query = @"SELECT * From LogMessage";

            if (predicates.Count > 0)
            {
                // Aggregate joins the predicates with " and ". For example, category and type give
                // "SELECT * From LogMessage where (category = @category) and (messageType =
                // @messageType)". The Count guard matters because Aggregate throws on an empty
                // list.
                query = string.Format("{0} where {1}", query, predicates.Aggregate((current, next) => $"{current} and {next}"));
            }

            // ToLogMessageEntities comes from the base class and maps the returned table to
            // entities.
            return ToLogMessageEntities(DataSource.GetData(query, dbParam.ToArray()));
        }

        public override string[] GetUserNames()
        {
            return DataSource.GetDataStrings("SELECT DISTINCT [UserName] FROM ConnectionLog", null);
        }

        /// <summary>
        /// Stamps end details onto an existing ConnectionLog row. Once EndDateTime or
        /// ManualEndDateTime is set, the GetOpened* queries stop returning that row.
        /// </summary>
        public override void LogConnectionClosed(LogConnectionClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }

            // Manual fields stay NULL for a normal close (CloseMode Connection). Any other close
            // mode records the end time a second time as a manual end, along with the current
            // Windows user who closed it.
            object manualEndDateTime = DBNull.Value;
            object manualClosedBy = DBNull.Value;
            if (info.CloseMode != LogConnectionClosedMode.Connection)
            {
                manualEndDateTime = info.EndDateTime;
                manualClosedBy = SecurityManager.CurrentWindowsUserName;
            }

            // The ID is converted with new Guid(...) before the try block, so a value the Guid
            // constructor rejects throws straight to the caller, without logging. Parameter order
            // matches the SET list followed by the WHERE ID.
            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                                                DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                                                DataSource.CreateParameter("@ManualEndDateTime", manualEndDateTime),
                                                DataSource.CreateParameter("@ManualClosedBy", manualClosedBy),
                                                DataSource.CreateParameter("@CloseMode", info.CloseMode),
                                                DataSource.CreateParameter("@ClosePrompt", info.ClosePrompt),
                                                DataSource.CreateParameter("@ActiveTime", info.ActiveTime),
                                                DataSource.CreateParameter("@ID", new Guid(info.ResultID))
                                            };

            try
            {
                DataSource.ExecuteNonQuery(@"UPDATE ConnectionLog SET 
  [EndDateTime] = ?, 
  [EndDateTimeUTC] = ?, 
  [ManualEndDateTime] = ?, 
  [ManualClosedBy] = ?, 
  [CloseMode] = ?,
  [ClosePrompt] = ?,
  [ActiveTime] = ?
WHERE [ID] = ?", parameters);
            }
            catch (Exception e)
            {
                // HandleException only decides whether the error is logged; the exception is
                // always rethrown.
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Edits the user-editable fields (status, comment, close prompt) of one log row by ID.
        /// Does nothing when offline or when given null.
        /// </summary>
        public override void UpdateLog(ConnectionLogEntity connectionLog)
        {
            if (OfflineManager.IsOffline || connectionLog == null) { return; }

            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@Status", connectionLog.Status),
                                                DataSource.CreateParameter("@Comment", connectionLog.Comment),
                                                DataSource.CreateParameter("@ClosePrompt", connectionLog.ClosePrompt),
                                                DataSource.CreateParameter("@ID", connectionLog.ID)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(@"UPDATE ConnectionLog SET 
  [Status] = ?, 
  [Comment] = ?, 
  [ClosePrompt] = ? 
WHERE [ID] = ?", parameters);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller gets no signal that the update
                // failed, unlike the insert and close paths, which rethrow.
                LogManager.LogSilentError(e);
            }
        }

        /// <summary>
        /// Writes a general log entry with a caller-chosen message type and a freshly generated row
        /// ID. Prompt, ticket, cost, data, close and open modes and the embedded flag are stored as
        /// NULL. SupportClose is false, so the entry never shows up as an open session.
        /// </summary>
        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline || info == null) { return; }
            var connection = info.Connection;

            // The security group, connection name and group name are derived from the connection
            // by the shared LogSubDataSource helpers.
            object securityGroup = LogSubDataSource.GetSecurityGroup(connection);

            // The order must match SQL_INSERT column by column; the parameter names do not
            // influence binding.
            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                                                DataSource.CreateParameter("@MessageType", connectionLogMessage),
                                                DataSource.CreateParameter("@ConnectionName", ToDBString(LogSubDataSource.GetConnectionName(connection))),
                                                DataSource.CreateParameter("@ConnectionTypeName", ToDBString(connection.ConnectionTypeName)),
                                                DataSource.CreateParameter("@ConnectionID", connection.ID),
                                                DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection))),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                                                DataSource.CreateParameter("@GroupName", ToDBString(LogSubDataSource.GetConnectionGroup(connection))),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                                DataSource.CreateParameter("@Prompt", DBNull.Value),
                                                DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                                                DataSource.CreateParameter("@SecurityGroup", securityGroup),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", false),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", DBNull.Value),
                                                DataSource.CreateParameter("@HostName", connection.HostExpanded),
                                                DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                                                DataSource.CreateParameter("@Version", ApplicationManager.Version),
                                                DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                // As in the other write paths, HandleException only controls silent logging before
                // the rethrow.
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Records a VPN close as its own row, typed CloseVPN, with the start and end times taken
        /// from info. It does not update the matching open row.
        /// </summary>
        protected override void InsertLog(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }
            var connection = info.Connection;

            object securityGroup = LogSubDataSource.GetSecurityGroup(connection);

            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                                                DataSource.CreateParameter("@MessageType", ConnectionLogMessage.CloseVPN),
                                                DataSource.CreateParameter("@ConnectionName", ToDBString(LogSubDataSource.GetConnectionName(connection))),
                                                DataSource.CreateParameter("@ConnectionTypeName", ToDBString(connection.ConnectionTypeName)),
                                                DataSource.CreateParameter("@ConnectionID", connection.ID),
                                                DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection))),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                                                DataSource.CreateParameter("@GroupName", ToDBString(LogSubDataSource.GetConnectionGroup(connection))),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                                DataSource.CreateParameter("@Prompt", DBNull.Value),
                                                DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                                                DataSource.CreateParameter("@SecurityGroup", securityGroup),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", false),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", DBNull.Value),
                                                DataSource.CreateParameter("@HostName", connection.HostExpanded),
                                                DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                                                DataSource.CreateParameter("@Version", ApplicationManager.Version),
                                                DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Records a VPN open, typed OpenVPN. End times are NULL because the VPN is still up.
        /// </summary>
        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }
            var connection = info.Connection;

            object securityGroup = LogSubDataSource.GetSecurityGroup(connection);

            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                                                DataSource.CreateParameter("@MessageType", ConnectionLogMessage.OpenVPN),
                                                DataSource.CreateParameter("@ConnectionName", ToDBString(LogSubDataSource.GetConnectionName(connection))),
                                                DataSource.CreateParameter("@ConnectionTypeName", ToDBString(connection.ConnectionTypeName)),
                                                DataSource.CreateParameter("@ConnectionID", connection.ID),
                                                DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection))),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                                                DataSource.CreateParameter("@GroupName", ToDBString(LogSubDataSource.GetConnectionGroup(connection))),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                                DataSource.CreateParameter("@Prompt", DBNull.Value),
                                                DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                                                DataSource.CreateParameter("@SecurityGroup", securityGroup),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", false),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", DBNull.Value),
                                                DataSource.CreateParameter("@HostName", connection.HostExpanded),
                                                DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                                                DataSource.CreateParameter("@Version", ApplicationManager.Version),
                                                DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Records a session opening. This is the only insert that can mark a row closable
        /// (SupportClose) and store open mode, prompt, ticket number and embedded flag.
        /// </summary>
        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }

            // A missing connection skips logging silently instead of throwing, because every
            // connection-derived column below needs it.
            if (info.Connection == null) return;

            var connection = info.Connection;

            object securityGroup = LogSubDataSource.GetSecurityGroup(connection);

            // The row ID comes from the caller's ResultID instead of a fresh GUID, so the caller
            // holds the key that LogConnectionClosed later matches with WHERE [ID] = ?.
            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", info.ResultID),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                                                DataSource.CreateParameter("@MessageType", ConnectionLogMessage.OpenConnection),
                                                DataSource.CreateParameter("@ConnectionName", ToDBString(LogSubDataSource.GetConnectionName(connection))),
                                                DataSource.CreateParameter("@ConnectionTypeName", ToDBString(connection.ConnectionTypeName)),
                                                DataSource.CreateParameter("@ConnectionID", connection.ID),
                                                DataSource.CreateParameter("@ConnectionUserName", ToDBString(info.ConnectionUserName, 256)),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                                                DataSource.CreateParameter("@GroupName", ToDBString(LogSubDataSource.GetConnectionGroup(connection))),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                                DataSource.CreateParameter("@Prompt", ToDBString(info.Prompt)),
                                                DataSource.CreateParameter("@TicketNumber", ToDBString(info.TicketNumber)),
                                                DataSource.CreateParameter("@SecurityGroup", securityGroup),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", info.SupportClose),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", (int)info.OpenConnectionMode),
                                                DataSource.CreateParameter("@HostName", connection.HostExpanded),
                                                DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                                                DataSource.CreateParameter("@Version", ApplicationManager.Version),
                                                DataSource.CreateParameter("@IsEmbedded", info.IsEmbedded)
                                            };

            try
            {
                // An insert failure propagates after optional logging, so a session whose open was
                // not recorded also has no row for a later close to update.
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes an administration audit row that is not tied to any connection: every connection,
        /// group, host and security column is NULL. The message type comes from info.LogMessage.
        /// </summary>
        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }

            // The optional name is appended in brackets. For example, message "Deleted" with name
            // "X" is stored as "Deleted [X]", and an empty name adds nothing.
            var name = !string.IsNullOrEmpty(info.Name) ? " [" + info.Name + "]" : string.Empty;

            // Here the Application column holds the descriptor's ClientApplication text, where the
            // other inserts use ApplicationManager.ApplicationName.
            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName,256)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName,256)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message + name)),
                                                DataSource.CreateParameter("@MessageType", info.LogMessage),
                                                DataSource.CreateParameter("@ConnectionName", DBNull.Value),
                                                DataSource.CreateParameter("@ConnectionTypeName", DBNull.Value),
                                                DataSource.CreateParameter("@ConnectionID", DBNull.Value),
                                                DataSource.CreateParameter("@ConnectionUserName", DBNull.Value),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                                                DataSource.CreateParameter("@GroupName", DBNull.Value),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName,256)),
                                                DataSource.CreateParameter("@Prompt", DBNull.Value),
                                                DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                                                DataSource.CreateParameter("@SecurityGroup", DBNull.Value),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", false),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", DBNull.Value),
                                                DataSource.CreateParameter("@HostName", DBNull.Value),
                                                DataSource.CreateParameter("@Application", ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                                DataSource.CreateParameter("@Version", ToDBString(ApplicationManager.Version, 100)),
                                                DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Records a macro, script or tool run against a connection, typed MacroExecution, with no
        /// end time.
        /// </summary>
        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null) { return; }
            var connection = info.Connection;

            object securityGroup = LogSubDataSource.GetSecurityGroup(connection);

            IDbDataParameter[] parameters = {
                                                DataSource.CreateParameter("@ID", Guid.NewGuid()),
                                                DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                                                DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                                                DataSource.CreateParameter("@MessageType", ConnectionLogMessage.MacroExecution),
                                                DataSource.CreateParameter("@ConnectionName", ToDBString(LogSubDataSource.GetConnectionName(connection))),
                                                DataSource.CreateParameter("@ConnectionTypeName", ToDBString(connection.ConnectionTypeName)),
                                                DataSource.CreateParameter("@ConnectionID", connection.ID),
                                                DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection))),
                                                DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                                                DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                                                DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                                                DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                                                DataSource.CreateParameter("@GroupName", ToDBString(LogSubDataSource.GetConnectionGroup(connection))),
                                                DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                                                DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                                DataSource.CreateParameter("@Prompt", DBNull.Value),
                                                DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                                                DataSource.CreateParameter("@SecurityGroup", securityGroup),
                                                DataSource.CreateParameter("@Cost", DBNull.Value),
                                                DataSource.CreateParameter("@Data", DBNull.Value),
                                                DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                                                DataSource.CreateParameter("@SupportClose", false),
                                                DataSource.CreateParameter("@CloseMode", DBNull.Value),
                                                DataSource.CreateParameter("@OpenMode", DBNull.Value),
                                                DataSource.CreateParameter("@HostName", connection.HostExpanded),
                                                DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                                                DataSource.CreateParameter("@Version", ApplicationManager.Version),
                                                DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
                                            };

            try
            {
                DataSource.ExecuteNonQuery(SQL_INSERT, parameters);
            }
            catch (Exception e)
            {
                if (info.HandleException)
                {
                    LogManager.LogSilentError(e);
                }
                throw;
            }
        }

        /// <summary>
        /// Removes saved versions of live entries (HistoryType other than 'D') modified on or
        /// before the date, and replaces the cache ID in the same transaction. Returns false when
        /// offline, when no date is given, or when either statement fails.
        /// </summary>
        private bool InternalDeleteEntryHistory(DateTime? date = null)
        {
            if (OfflineManager.IsOffline || !date.HasValue) { return false; }

            // Uses its own connection so that the delete and the cache-ID change share one
            // transaction.
            using (IDbConnection connection = DataSource.CreateDbConnection())
            {
                connection.Open();

                IDbTransaction transaction = connection.BeginTransaction();

                try
                {
                    // 'D' rows are excluded, so the records of deleted entries survive this
                    // cleanup.
                    DataSource.ExecuteNonQuery(@"delete from ConnectionHistory where HistoryType != 'D' and ModifiedDate <= ?", transaction, new[]
                    {
                        DataSource.CreateParameter("@ModifiedDate", date)
                    });
                    // randomblob(16) is SQLite's built-in source of 16 random bytes. Being in the
                    // same transaction, the new cache ID is stored only if the delete also
                    // commits.
                    DataSource.ExecuteNonQuery(@"UPDATE DatabaseInfo SET ConnectionCacheID = randomblob(16)", transaction);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // On any failure both statements are rolled back, and the error goes to the
                    // debug log instead of the error log.
                    DataSource.Rollback(transaction);
                    LogManager.LogDebug(e, false, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one DELETE from the optional criteria and may first run a cleanup delete for
        /// deleted entries. Traced cases: no criteria gives "where HistoryType = 'D'"; connection
        /// only gives "where ConnectionID = ?"; connection plus history ID gives "where
        /// ConnectionID = ? and ID = ?"; date only gives "where HistoryType = 'D' and ModifiedDate
        /// &lt;= ?". The methods in this class pass a history ID only together with a connection
        /// ID.
        /// </summary>
        private bool InternalDeleteHistory(Guid? connectionID, int? historyID, DateTime? date = null)
        {
            if (OfflineManager.IsOffline) { return false; }

            using (IDbConnection connection = DataSource.CreateDbConnection())
            {
                connection.Open();

                // The cleanup deletes, the cache-ID change and the main delete all share this one
                // transaction.
                IDbTransaction transaction = connection.BeginTransaction();

                try
                {
                    var parameters = new List<IDbDataParameter>();

                    // predicateQuery starts as " where " and is switched to " and " after each
                    // clause, so the next clause is joined correctly.
                    string deleteQuery = @"delete from ConnectionHistory";
                    string predicateQuery = " where ";

                    // With no criteria, the main delete removes every 'D' row.
                    if (!connectionID.HasValue && !historyID.HasValue && !date.HasValue)
                    {
                        deleteQuery += predicateQuery;
                        deleteQuery += @"HistoryType = 'D'";
                        predicateQuery = " and ";

                        try
                        {
                            // This cleanup deletes the other versions of deleted connections. It
                            // must run before the 'D' rows are removed, because its subquery finds
                            // those connections through their 'D' rows. A failure is only logged,
                            // so the main delete still runs.
                            DataSource.ExecuteNonQuery(@"delete from ConnectionHistory where HistoryType != 'D' and ConnectionID in (select chD.ConnectionID from ConnectionHistory chD where chD.HistoryType = 'D')", transaction);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogSilentError(e);
                        }
                    }

                    if (connectionID.HasValue)
                    {
                        deleteQuery += predicateQuery;
                        deleteQuery += @"ConnectionID = ?";
                        predicateQuery = " and ";

                        parameters.Add(DataSource.CreateParameter("@ConnectionID", connectionID.Value));
                    }

                    // The parameter is added right after the ConnectionID parameter, matching the
                    // order of the clauses.
                    if (historyID.HasValue)
                    {
                        deleteQuery += predicateQuery;
                        deleteQuery += @"ID = ?";

                        parameters.Add(DataSource.CreateParameter("@ID", historyID.Value));
                    }

                    if (date.HasValue)
                    {
                        // Without a connection, a date-limited delete is restricted to 'D' rows.
                        // The versions of deleted connections that are also at or before the date
                        // are first removed by the cleanup below, for the same ordering reason as
                        // the no-criteria case.
                        if (!connectionID.HasValue)
                        {
                            deleteQuery += predicateQuery;
                            deleteQuery += @"HistoryType = 'D'";
                            predicateQuery = " and ";

                            try
                            {
                                DataSource.ExecuteNonQuery(@"delete from ConnectionHistory where HistoryType != 'D' and ConnectionID in (select chD.ConnectionID from ConnectionHistory chD where chD.HistoryType = 'D') and ModifiedDate <= ?", transaction, new[]
                                {
                                    DataSource.CreateParameter("@ModifiedDate", date.Value)
                                });
                            }
                            catch (Exception e)
                            {
                                LogManager.LogSilentError(e);
                            }
                        }

                        // The date clause is always appended last, so its parameter is added last
                        // to match the final '?'.
                        deleteQuery += predicateQuery;
                        deleteQuery += @"ModifiedDate <= ?";

                        parameters.Add(DataSource.CreateParameter("@ModifiedDate", date.Value));
                    }

                    try
                    {
                        // The cache ID is replaced before the main delete. Both take effect only
                        // on the Commit below.
                        DataSource.ExecuteNonQuery(@"UPDATE DatabaseInfo SET ConnectionCacheID = randomblob(16)", transaction);
                        DataSource.ExecuteNonQuery(deleteQuery, transaction, parameters.ToArray());
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // When the cache update, the main delete or the commit fails, the error is
                        // logged and false is returned without calling Commit, so neither change
                        // is kept.
                        LogManager.LogSilentError(e);
                        return false;
                    }
                }
                catch
                {
                    // Reached when a step outside the inner try fails. The transaction is rolled
                    // back and the caller gets false with nothing logged.
                    DataSource.Rollback(transaction);
                    return false;
                }
            }

            return true;
        }
    }
}
