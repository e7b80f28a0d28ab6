/*
 * Stores and queries connection log rows, connection history, session recordings and server log
 * messages in a relational database that is reached through the parent
 * DatabaseConnectionDataSource. Most public methods first check the offline flag, then build SQL
 * text with the parent's table prefix and dialect helpers, bind values through CreateParameter and
 * run the statement with the parent's GetData, ExecuteNonQuery or ExecuteReader. Most statements
 * use positional "?" placeholders, so the order of the parameter list must match the order of the
 * placeholders in the text. The InsertLog overloads share the SQL_INSERT column list. The readers
 * hand the resulting DataTables to converter helpers that turn them into entity arrays.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	/// <summary>
	/// Log sub data source whose Parent is expected to be a DatabaseConnectionDataSource, because
	/// almost every member reaches the database only through that parent.
	/// </summary>
	public class DatabaseLogSubDataSource: LogSubDataSource
	{
		#region constants

		/// <summary>
		/// {0} is replaced with the table prefix through string.Format. The VALUES list holds one
		/// positional placeholder per listed column, so every InsertLog overload must build its
		/// parameter array in exactly this column order, and adding a column means adding a value
		/// at the same position in each overload.
		/// </summary>
		private const string SQL_INSERT = @"INSERT INTO {0}ConnectionLog (
            ID
           ,Username
           ,MachineName
           ,Message
           ,MessageType
           ,ConnectionName
           ,ConnectionTypeName
           ,ConnectionID
           ,StartDateTime
           ,EndDateTime
           ,StartDateTimeUTC
           ,EndDateTimeUTC
           ,GroupName
           ,Comment
           ,LoggedUserName
           ,ConnectionUserName
           ,Prompt
           ,SecurityGroup
           ,Cost
           ,Data
           ,UserInfoID
           ,SupportClose
           ,CloseMode
           ,OpenMode
           ,HostName
           ,Application
           ,Version
           ,IsEmbedded
           ,RepositoryID
           ,TicketNumber
           ,CreationDate
           ,IsPrivate
)
 VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
		
		#endregion
		
		/// <summary>
		/// Deleting logs is always offered by this source; the work is done by DeleteLogs and
		/// GetDeleteLogSql.
		/// </summary>
		public override bool IsDeleteLogSupported => true;

		/// <summary>
		/// The all-vault query in GetOpenedConnectionsAllVaults is offered only when the security
		/// layer supports repositories.
		/// </summary>
		public override bool IsGetOpenedConnectionsFromAllVaultsSupported => DataSource.Security.IsRepositorySupported;
		
		/// <summary>
		/// Evaluates to null when Parent is of another type. Only BackupLogs, DeleteLogs and
		/// SaveRecording test the cast before they use it.
		/// </summary>
		private DatabaseConnectionDataSource DataSource => Parent as DatabaseConnectionDataSource;

		/// <summary>
		/// Runs the same filter as DeleteLogs in select mode and writes the selected rows to
		/// backupPath as XML, so the backup holds the rows that a DeleteLogs call with the same
		/// filter would remove at that moment. Returns false when offline, when the parent is not a
		/// database source, or when writing the file raises UnauthorizedAccessException, whose
		/// message is shown to the user. Other exceptions propagate to the caller.
		/// </summary>
		public override bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
		{
			if (OfflineManager.IsOffline) return false;
			
			var dataSource = Parent as DatabaseConnectionDataSource;
			if (dataSource == null) return false;
			using (var connection = dataSource.CreateDbConnection())
			{
				DataSource.OpenConnection(connection);
                
				// Passing true makes GetDeleteLogSql emit a SELECT instead of a DELETE, over the
				// same FROM and WHERE text.
				var sql = GetDeleteLogSql(dataSource, filter, true, out var parameters);

				var result = dataSource.GetData(sql, parameters.ToArray(), 6000);
				try
				{
					result.WriteXml(backupPath);

					return true;
				}
				catch (UnauthorizedAccessException e)
				{
					UIManager.ShowErrorMessage(e.Message);
				}
				return false;
			}
		}

		/// <summary>
		/// Builds a DELETE over ConnectionHistory in which each history row ch is joined to the
		/// rows chD of the same connection, then appends conditions taken from the mode, the scope
		/// and the filter fields. The delete and the cache id update run in one transaction. A null
		/// filter is replaced by a default one. Returns false when offline, when Orphan mode has no
		/// ModifiedDate, or when any exception occurs during execution; that exception is logged at
		/// debug level.
		/// </summary>
		public override bool DeleteHistory(DeleteHistoryFilter filter)
		{
			if (OfflineManager.IsOffline) return false;

			if (filter == null) filter = new DeleteHistoryFilter();
			var param = new List<IDbDataParameter>();

			// This join is inserted at {1}. The r alias used by the scope conditions below exists
			// only when the join is present.
			var repositoryConditions = DataSource.Security.IsRepositorySupported
					? $"\r\n    LEFT OUTER JOIN {DataSource.SQLTablePrefix}Repository r on ch.RepositoryID = r.ID"
					: string.Empty;
			
			// Connector for the next condition: the first condition gets "WHERE " and every later
			// one gets " AND ". Each block that appends a condition resets it to " AND ".
			var whereContainerCondition = "WHERE ";
			
			// {0} is the table prefix and {1} the optional repository join. The text is formatted
			// only just before execution, so appended conditions must not contain braces.
			var deleteStatement = @"
DELETE ch
FROM {0}ConnectionHistory ch
    INNER JOIN {0}ConnectionHistory chD ON ch.ConnectionID = chD.ConnectionID{1}
";

			// Orphan mode deletes history rows modified on or before ModifiedDate whose connection
			// has no 'D' row, found by the left join plus the IS NULL test. Because this statement
			// already has its own WHERE, later conditions are joined with AND.
			if (filter.Mode == DeleteHistoryMode.Orphan)
			{
				if (!filter.ModifiedDate.HasValue)
					return false;

				deleteStatement = @"
DELETE ch
FROM {0}ConnectionHistory ch
    LEFT OUTER JOIN {0}ConnectionHistory chd ON ch.ConnectionID = chd.ConnectionID AND chd.HistoryType = 'D'{1}
WHERE chd.ConnectionID IS NULL AND ch.ModifiedDate <= @ModifiedDate";

				whereContainerCondition = " AND ";
				
				param.Add(DataSource.CreateParameter("@ModifiedDate", filter.ModifiedDate.Value));
				
					
				// Clearing these fields keeps the generic blocks below from adding ConnectionID,
				// ID or ModifiedDate conditions, since ModifiedDate is already bound above. This
				// modifies the filter object the caller passed in.
				filter.ModifiedDate = null;
				filter.ConnectionID = null;
				filter.HistoryID = null;
				filter.HistoryUuid = null;
			}
				
			
			// The scope narrows the delete by repository. r.ID refers to the joined Repository
			// row, and SpecificRepository binds the parent's current RepositoryID.
			switch (filter.Scope)
			{
				case DeleteHistoryScope.SpecificRepository:
					deleteStatement += whereContainerCondition;
					deleteStatement += "r.ID = @RepositoryID";
					whereContainerCondition = " AND ";
					param.Add(DataSource.CreateParameter("@RepositoryID", DataSource.RepositoryID));
					break;
				case DeleteHistoryScope.AllRepository:
					deleteStatement += whereContainerCondition;
					deleteStatement += "r.ID IS NOT NULL";
					whereContainerCondition = " AND ";
					break;
				// Matches ch.RepositoryID against the current repository when the data source is
				// in private vault mode, and against the user's info ID value otherwise. When
				// private vaults as repositories are not supported, no condition is added at all.
				case DeleteHistoryScope.PrivateVault:
				{
					if (DataSource.Security.IsPrivateVaultAsRepositorySupported)
					{
						deleteStatement += whereContainerCondition;
						deleteStatement += "ch.RepositoryID = @RepositoryID";
						whereContainerCondition = " AND ";

						if (DataSource.PrivateVaultMode)
						{
							param.Add(DataSource.CreateParameter("@RepositoryID", DataSource.RepositoryID));
						}
						else
						{
							param.Add(DataSource.CreateParameter("@RepositoryID", SecurityManager.UserInfoIDValue));
						}
					}
				}
					break;
				// Keeps only the history rows for which the repository join found no Repository
				// row.
				case DeleteHistoryScope.AllExceptPrivateVaultAndRepository:
					if (DataSource.Security.IsPrivateVaultAsRepositorySupported)
					{
						deleteStatement += whereContainerCondition;
						deleteStatement += "r.ID IS NULL";
						whereContainerCondition = " AND ";
					}
					break;
			}

			// In Filter mode with no connection and no history id, the delete is limited to
			// connections that have a 'D' row. Because ch is joined to every chD of the same
			// connection, all history rows of such a connection match.
			if (!filter.ConnectionID.HasValue && !filter.HistoryID.HasValue &&
			    filter.Mode == DeleteHistoryMode.Filter)
			{
				deleteStatement += whereContainerCondition;
				deleteStatement += "chD.HistoryType = 'D'";
				whereContainerCondition = " AND ";
			}

			// Limits the delete to the history of one connection through the joined rows.
			if (filter.ConnectionID.HasValue)
			{
				deleteStatement += whereContainerCondition;
				deleteStatement += "chD.ConnectionID = @ConnectionID";
				whereContainerCondition = " AND ";
				param.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
			}

			// Limits the delete to a single history row by its numeric ID.
			if (filter.HistoryID.HasValue)
			{
				deleteStatement += whereContainerCondition;
				deleteStatement += "ch.ID = @ID";
				whereContainerCondition = " AND ";
				param.Add(DataSource.CreateParameter("@ID", filter.HistoryID.Value));
			}

			// Applies the cut-off date, which is bound under the same name that Orphan mode uses;
			// Orphan mode cleared ModifiedDate above, so that name is never bound twice.
			if (filter.ModifiedDate.HasValue)
			{
				deleteStatement += whereContainerCondition;

				// With a ConnectionID the date is compared on the deleted row itself. Otherwise it
				// is compared on the joined chD row; in plain Filter mode that is the 'D' row, so
				// whole histories go for connections whose 'D' row is dated on or before the
				// cut-off.
				deleteStatement += filter.ConnectionID.HasValue ? "ch.ModifiedDate <= @ModifiedDate" : "chD.ModifiedDate <= @ModifiedDate";
				param.Add(DataSource.CreateParameter("@ModifiedDate", filter.ModifiedDate.Value));
			}

			using (var connection = DataSource.CreateDbConnection())
			{
				DataSource.OpenConnection(connection);

				// The transaction makes the delete and the cache id change commit together, or
				// roll back together when either one fails.
				var transaction = connection.BeginTransaction();

				try
				{
					DataSource.ExecuteNonQuery(
						string.Format(deleteStatement,
							DataSource.SQLTablePrefix, repositoryConditions), transaction, param.ToArray());

					// SQLNewGuid is the parent's dialect expression for a new GUID. DatabaseInfo
					// receives a fresh ConnectionCacheID in the same transaction as the delete.
					DataSource.ExecuteNonQuery($"UPDATE {DataSource.SQLTablePrefix}DatabaseInfo SET ConnectionCacheID = {DataSource.SQLNewGuid}", transaction);
					transaction.Commit();
				}
				catch (Exception e)
				{
					DataSource.Rollback(transaction);
					LogManager.LogDebug(e);
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Runs GetDeleteLogSql in delete mode and returns true once the command has run. Unlike
		/// BackupLogs, this method catches nothing, so database errors reach the caller.
		/// </summary>
		public override bool DeleteLogs(DeleteConnectionLogFilter filter)
		{
			if (OfflineManager.IsOffline) return false;

			var dataSource = Parent as DatabaseConnectionDataSource;
			if (dataSource == null) return false;
			using (var connection = dataSource.CreateDbConnection())
			{
				DataSource.OpenConnection(connection);
                
				var sql = GetDeleteLogSql(dataSource, filter, false, out var parameters);
                
				dataSource.ExecuteNonQuery(sql, parameters.ToArray(), 6000);

				return true;
			}
		}
		
		/// <summary>
		/// Returns the log rows that are not tied to a connection, such as the audit rows written
		/// by InsertLog(LogAdministrationAuditInfo), newest first. Each filter field that is set
		/// adds one predicate and its parameter in the same order. The filter must not be null
		/// because its fields are read directly.
		/// </summary>
		public override ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionLogEntity[0];
			}

			var options = new List<string>();
			var param = new List<IDbDataParameter>();

			if (filter.StartDate.HasValue)
			{
				options.Add("StartDateTime >= ?");
				param.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
			}

			if (filter.EndDate.HasValue)
			{
				options.Add("StartDateTime <= ?");
				param.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
			}

			if (filter.StartDateUTC.HasValue)
			{
				options.Add("StartDateTimeUTC >= ?");
				param.Add(DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
			}

			if (filter.EndDateUTC.HasValue)
			{
				options.Add("StartDateTimeUTC <= ?");
				param.Add(DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
			}

			if (!string.IsNullOrEmpty(filter.UserName))
			{
				// Either column may match the user name, so the same value is bound twice, once
				// for each placeholder.
				options.Add("(UserName = ? OR LoggedUserName = ?)");
				param.Add(DataSource.CreateParameter("@UserName", filter.UserName));
				param.Add(DataSource.CreateParameter("@LoggedUserName", filter.UserName));
			}

			if (!string.IsNullOrEmpty(filter.MachineName))
			{
				options.Add("MachineName = ?");
				param.Add(DataSource.CreateParameter("@MachineName", filter.MachineName));
			}

			if (!string.IsNullOrEmpty(filter.TicketNumber))
			{
				options.Add("TicketNumber = ?");
				param.Add(DataSource.CreateParameter("@TicketNumber", filter.TicketNumber));
			}

			if (!string.IsNullOrEmpty(filter.LoggedUserName))
			{
				options.Add("LoggedUserName = ?");
				param.Add(DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
			}

			if (!string.IsNullOrEmpty(filter.Message))
			{
				options.Add("Message LIKE ?");
				// The text is wrapped for a contains match; for example, "fail" becomes "%fail%".
				param.Add(DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message)));
			}

			// Restricts the result to rows with no connection, which is what separates
			// administration entries from connection events.
			options.Add("ConnectionID IS NULL");
			if (options.Count == 0)
			{
				return null;
			}

			// BuildPredicates joins the collected options into the WHERE clause; the parameter
			// list was built in the same order.
			var sql = $"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog WHERE {DatabaseConnectionDataSource.BuildPredicates(options)} ORDER BY StartDateTime DESC";

			var dt = DataSource.GetData(sql, param.ToArray());

			return LogConverterHelper.ToConnectionLogEntities(dt);
		}

		/// <summary>
		/// Returns one row per ConnectionID. Each column takes the latest UTC start among the rows
		/// with the listed MessageType codes, except CreationDate, which takes the earliest. The
		/// CASE yields null for the other codes, and MAX and MIN skip nulls, so a connection
		/// without a given code gets null in that column.
		/// </summary>
		public override ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionLastUsageEntity[0];
			}

			var sql = @"
SELECT
    ConnectionID,
    MAX(CASE WHEN MessageType in (6, 5) THEN StartDateTimeUTC ELSE null END) AS LastModifiedOn,
    MAX(CASE WHEN MessageType in (47) THEN StartDateTimeUTC ELSE null END) AS LastViewedOn,
    MAX(CASE WHEN MessageType in (4) THEN StartDateTimeUTC ELSE null END) AS LastOpenedOn,
    MIN(CASE WHEN MessageType in (5) THEN StartDateTimeUTC ELSE null END) AS CreationDate,
    MAX(CASE WHEN MessageType in (43) THEN StartDateTimeUTC ELSE null END) AS PasswordLastViewedOn
FROM {0}ConnectionLog 
WHERE MessageType in (47, 6, 5, 4, 43)
GROUP BY ConnectionID";

			// Only the table prefix is formatted in; the query takes no parameters.
			sql = string.Format(sql, DataSource.SQLTablePrefix);

			return LogConverterHelper.ToConnectionLastUsageEntities(DataSource.GetData(sql));
		}

		/// <summary>
		/// Distinct group names, limited to the current repository by SelectDistinctFromLog.
		/// </summary>
		public override string[] GetGroupNames()
		{
			return SelectDistinctFromLog("GroupName");
		}

		/// <summary>
		/// Returns every history row of one connection, whatever its HistoryType, with no
		/// repository filter and no ordering. Returns an empty array when offline.
		/// </summary>
		public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionHistoryEntity[0];
			}

			var param = new[] { DataSource.CreateParameter("@ConnectionID", connectionID) };

			return LogConverterHelper.ToConnectionHistoryEntities(
				DataSource.GetData(
					$"SELECT HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, AttachmentHistoryID FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE ConnectionID = ?",
					param));
		}

		/// <summary>
		/// Rebuilds a Connection object from a stored history row. The Data column is decrypted for
		/// the connection id and then deserialized. RepositoryID and IsPrivate are set from the row
		/// and from the current data source. Returns null when offline, when no row or no data
		/// exists, or when any step throws; the exception is logged at debug level.
		/// </summary>
		public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
		{
			if (OfflineManager.IsOffline)
			{
				return null;
			}

			// These are bound in order to the ID and ConnectionID placeholders of the query below.
			var param = new[]
			{
				DataSource.CreateParameter("@ID", historyID),
				DataSource.CreateParameter("@ConnectionID", connectionID)
			};


			using (var conn = DataSource.CreateDbConnection())
			{
				DataSource.OpenConnection(conn);

				try
				{
					var res =
						DataSource.ExecuteReader(
							$"SELECT Data, RepositoryID FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE ID = ? AND ConnectionID = ?", conn,
							param);

					if (res.Read())
					{
						// An empty or null Data value returns null before decryption is attempted.
						var value = res.GetString(0);
						if (string.IsNullOrEmpty(value))
							return null;
						// The provider decrypts with the parent data source and the connection id;
						// the result is the serialized text that LoadObjectFromString reads into a
						// Connection.
						value = DataSource.Engine.SecurityProvider.Decrypt(Parent, connectionID, value);
						var connection =
							(Connection) SerializationManager.LoadObjectFromString(value, typeof(Connection), false);

						if (connection != null)
						{
							// A null RepositoryID reads as the default repository's empty Guid.
							connection.RepositoryID = res.ReadGuid(1).ToString();
							// The entry is marked private only in private vault mode and when its
							// repository equals the current one; the comparison ignores case, so
							// GUID text in any letter case matches.
							connection.IsPrivate = DataSource.PrivateVaultMode &&
							                       string.Equals(DataSource.RepositoryID, connection.RepositoryID,
								                       StringComparison.InvariantCultureIgnoreCase);
						}

						return connection;
					}

					return null;
				}
				catch (Exception e)
				{
					LogManager.LogDebug(e);
					return null;
				}
			}
		}

		/// <summary>
		/// Lists deleted entries, that is rows with HistoryType 'D', for the current repository.
		/// SQLIsNullSyntax turns a null RepositoryID into the default repository id, and a blank
		/// current repository is also replaced by that id, so rows with a null repository match
		/// while the data source has no repository. Returns an empty array when offline and null on
		/// any query error.
		/// </summary>
		public override ConnectionHistoryEntity[] GetHistoryDeleted()
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionHistoryEntity[0];
			}

			var param = new[]
			{
				DataSource.CreateParameter("@HistoryType", "D"),
				DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString()),
				DataSource.CreateParameter("@RepositoryID",
					string.IsNullOrWhiteSpace(DataSource.RepositoryID)
						? ConnectionDefinitionManager.DefaultRepositoryID.ToString()
						: DataSource.RepositoryID)
			};

			try
			{
				return LogConverterHelper.ToConnectionHistoryEntities(
				DataSource.GetData(
						$"SELECT HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, MetaData FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE HistoryType = @HistoryType AND ({DataSource.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID) ",
						param));
			}
			catch (Exception e)
			{
				LogManager.LogDebug(e);
				return null;
			}
		}

		/// <summary>
		/// Returns the connection log rows matching every field set on the filter, newest first.
		/// Conditions and parameters are appended in one fixed order so that the positional
		/// placeholders line up. The filter must not be null.
		/// </summary>
		public override ConnectionLogEntity[] GetLog(LogFilter filter)
		{
			if (OfflineManager.IsOffline) return new ConnectionLogEntity[0];

			var options = new List<string>();
			var param = new List<IDbDataParameter>();

			if (filter.ConnectionID.HasValue)
			{
				options.Add("ConnectionID = ?");
				param.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
			}

			if (filter.StartDate.HasValue)
			{
				options.Add("StartDateTime >= ?");
				param.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
			}

			if (filter.EndDate.HasValue)
			{
				options.Add("StartDateTime <= ?");
				param.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
			}

			if (filter.StartDateUTC.HasValue)
			{
				options.Add("StartDateTimeUTC >= ?");
				param.Add(DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
			}

			if (filter.EndDateUTC.HasValue)
			{
				options.Add("StartDateTimeUTC <= ?");
				param.Add(DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
			}

			if (!string.IsNullOrEmpty(filter.UserName))
			{
				// Either column may match the user name, so the value is bound twice.
				options.Add("(UserName = ? OR LoggedUserName = ?)");
				param.Add(DataSource.CreateParameter("@UserName", filter.UserName));
				param.Add(DataSource.CreateParameter("@LoggedUserName", filter.UserName));
			}

			if (!string.IsNullOrEmpty(filter.MachineName))
			{
				options.Add("MachineName = ?");
				param.Add(DataSource.CreateParameter("@MachineName", filter.MachineName));
			}

			if (!string.IsNullOrEmpty(filter.TicketNumber))
			{
				options.Add("TicketNumber = ?");
				param.Add(DataSource.CreateParameter("@TicketNumber", filter.TicketNumber));
			}

			if (!string.IsNullOrEmpty(filter.ConnectionName))
			{
				options.Add("ConnectionName = ?");
				param.Add(DataSource.CreateParameter("@ConnectionName", filter.ConnectionName));
			}

			if (!string.IsNullOrEmpty(filter.LoggedUserName))
			{
				options.Add("LoggedUserName = ?");
				param.Add(DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
			}

			if (!string.IsNullOrEmpty(filter.GroupName))
			{
				options.Add("GroupName LIKE ?");
				// GroupName, Message, Comment, Prompt and ClosePrompt use contains matches through
				// LikeEscapeString; the other text fields need an exact match.
				param.Add(DataSource.CreateParameter("@GroupName", LikeEscapeString(filter.GroupName)));
			}

			if (!string.IsNullOrEmpty(filter.Message))
			{
				options.Add("Message LIKE ?");
				param.Add(DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message)));
			}

			if (!string.IsNullOrEmpty(filter.Comment))
			{
				options.Add("Comment LIKE ?");
				param.Add(DataSource.CreateParameter("@Comment", LikeEscapeString(filter.Comment)));
			}

			if (!string.IsNullOrEmpty(filter.Prompt))
			{
				options.Add("Prompt LIKE ?");
				param.Add(DataSource.CreateParameter("@Prompt", LikeEscapeString(filter.Prompt)));
			}

            if (!string.IsNullOrEmpty(filter.ClosePrompt))
            {
                options.Add("ClosePrompt LIKE ?");
                param.Add(DataSource.CreateParameter("@ClosePrompt", LikeEscapeString(filter.ClosePrompt)));
            }

            if (!string.IsNullOrEmpty(filter.RepositoryID))
            {
                // The first placeholder receives the default repository id that replaces null
                // RepositoryID values, and the second receives the repository that is compared,
                // matching the order of the two parameters added below.
                options.Add($"{DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?");
	            param.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));

	            // Empty strings never reach this point, so only a whitespace-only RepositoryID
	            // falls back to the default repository id.
	            var repositoryId = SubDataSource.ToDBGuid(
		            string.IsNullOrWhiteSpace(filter.RepositoryID) ? 
			            ConnectionDefinitionManager.DefaultRepositoryID.ToString() : 
			            filter.RepositoryID);

	            param.Add(DataSource.CreateParameter("@RepositoryID", repositoryId));
            }

			// An empty filter returns no rows instead of reading the whole table.
			if (options.Count == 0)
			{
				return new ConnectionLogEntity[0];
			}

			var sql = $"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog WHERE {DatabaseConnectionDataSource.BuildPredicates(options)} ORDER BY StartDateTime DESC";

			var dt = DataSource.GetData(sql, param.ToArray());

			return LogConverterHelper.ToConnectionLogEntities(dt);
		}

		public override string[] GetMachineNames()
		{
			return SelectDistinctFromLog("MachineName");
		}

		/// <summary>
		/// Finds sessions of one connection in the current repository that were logged as opened
		/// with SupportClose set and still have no end or manual end. Only sessions started after
		/// the start of the day seven days back are considered, so older sessions that were never
		/// closed are not reported. Returns null when offline, unlike the other opened-connection
		/// queries, which return an empty array.
		/// </summary>
		public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
		{
			if (OfflineManager.IsOffline)
			{
				return null;
			}
            
			// A blank current repository is compared as the default repository, which also matches
			// rows whose RepositoryID is null.
			var repositoryId = SubDataSource.ToDBGuid(
				string.IsNullOrWhiteSpace(DataSource.RepositoryID) ? 
					ConnectionDefinitionManager.DefaultRepositoryID.ToString() : 
					DataSource.RepositoryID);
            
			var param = new[]
			{
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Opened),
				DataSource.CreateParameter("@ConnectionID", connectionID),
				DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
				DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString()),
				DataSource.CreateParameter("@RepositoryID", repositoryId),
			};

			var sql =
				$@"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND MessageType = ?
  AND ConnectionID = ?
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND StartDateTime > ?
  AND {DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?
ORDER BY StartDateTime DESC";

			var dt = DataSource.GetData(sql, param);

			return LogConverterHelper.ToConnectionLogEntities(dt);
		}

		/// <summary>
		/// Same open-session test as GetOpenedConnectionInfo, but for every connection in the
		/// current repository; here the default repository id is also passed through ToDBGuid
		/// before it is bound.
		/// </summary>
		public override ConnectionLogEntity[] GetOpenedConnections()
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionLogEntity[0];
			}

			var repositoryId = SubDataSource.ToDBGuid(
				string.IsNullOrWhiteSpace(DataSource.RepositoryID) ? 
					ConnectionDefinitionManager.DefaultRepositoryID.ToString() : 
					DataSource.RepositoryID);

			var param = new[]
			{
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Opened),
				DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
				DataSource.CreateParameter("@DefaultRepositoryID", SubDataSource.ToDBGuid(ConnectionDefinitionManager.DefaultRepositoryID.ToString())),
				DataSource.CreateParameter("@RepositoryID", repositoryId),
			};
			
			var sql =
				$@"SELECT *
FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND MessageType = ?
  AND StartDateTime > ?
  AND {DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?
ORDER BY StartDateTime DESC";

			var dt = DataSource.GetData(sql, param);

			return LogConverterHelper.ToConnectionLogEntities(dt);
		}

		/// <summary>
		/// Same open-session test without any repository condition, so sessions from every
		/// repository are returned; see IsGetOpenedConnectionsFromAllVaultsSupported.
		/// </summary>
		public override ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
		{
			if (OfflineManager.IsOffline)
			{
				return new ConnectionLogEntity[0];
			}
            
			var param = new[]
			{
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Opened),
				DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
			};
            
			var sql =
				$@"SELECT *
FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND MessageType = ?
  AND StartDateTime > ?
ORDER BY StartDateTime DESC";
                
			var dt = DataSource.GetData(sql, param);
                
			return LogConverterHelper.ToConnectionLogEntities(dt);
		}

		/// <summary>
		/// Returns session recording episodes filtered by connection and by creation date range.
		/// When no filter field is set, it returns an empty array instead of querying. The filter
		/// must not be null.
		/// </summary>
		public override SessionRecordingEpisodeEntity[] GetRecordingEpisodes(SessionRecordingFilter filter)
		{
			if (OfflineManager.IsOffline)
			{
				return new SessionRecordingEpisodeEntity[0];
			}

			var options = new List<string>();
			var param = new List<IDbDataParameter>();

			if (filter.ConnectionID.HasValue)
			{
				options.Add("ConnectionID = ?");
				param.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
			}

			if (filter.StartDate.HasValue)
			{
				options.Add("CreationDate >= ?");
				param.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
			}

			if (filter.EndDate.HasValue)
			{
				options.Add("CreationDate <= ?");
				param.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
			}

			if (options.Count == 0)
			{
				return new SessionRecordingEpisodeEntity[0];
			}

			// Rows of the same log entry and recording type merge into one episode with the
			// earliest creation date and the summed duration; for example, two rows with durations
			// 30 and 45 give one episode with 75.
			var sql = $@"
SELECT 
    ConnectionID
   ,ConnectionLogID
   ,RecordingType
   ,MIN(CreationDate) AS CreationDate
   ,SUM(Duration) AS Duration
FROM {DataSource.SQLTablePrefix}SessionRecording WHERE {DatabaseConnectionDataSource.BuildPredicates(options)} GROUP BY ConnectionLogID, ConnectionID, RecordingType ORDER BY CreationDate";

			var dt = DataSource.GetData(sql, param.ToArray());

			return ToSessionRecordingEpisodeEntity(dt);
		}

		/// <summary>
		/// Reads server log messages using named parameters, each condition wrapped in parentheses
		/// and joined with AND. A null filter gives an empty array, and a filter with nothing set
		/// returns every row. The AddCustomWhereFilters hook can add further conditions before the
		/// query runs.
		/// </summary>
		public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
		{
			if (filter == null) return new LogMessageEntity[0];
			var conditions = new List<string>();
			var dbDataParameters = new List<IDbDataParameter>();
            

			if (filter.Category.HasValue)
			{
				conditions.Add("(Category = @Category)");
				var dbDataParameter = DataSource.CreateParameter("@Category", DbType.Int32, filter.Category.Value);
				dbDataParameters.Add(dbDataParameter);
			}

			if (filter.MessageType.HasValue)
			{
				conditions.Add("(MessageType = @MessageType)");
				var dbDataParameter = DataSource.CreateParameter("@MessageType", DbType.Int32, filter.MessageType.Value);
				dbDataParameters.Add(dbDataParameter);
			}

			if (!string.IsNullOrEmpty(filter.UserName))
			{
				conditions.Add("(UserName LIKE @UserName)");
				var dbDataParameter = DataSource.CreateParameter("@UserName", DbType.String,
					LikeEscapeString(filter.UserName), 256);
				dbDataParameters.Add(dbDataParameter);
			}

			if (!string.IsNullOrEmpty(filter.Text))
			{
				// One @text parameter serves both LIKE tests, so the message and the title are
				// searched for the same text.
				conditions.Add("(Message LIKE @text OR Title LIKE @text)");
				var dbDataParameter = DataSource.CreateParameter("@text", DbType.String, LikeEscapeString(filter.Text),
					1000);
				dbDataParameters.Add(dbDataParameter);
			}

			if (filter.FromDate.HasValue)
			{
				IDbDataParameter dbDataParameter;
				// With both dates set, the end bound is moved to the last millisecond of ToDate's
				// day. For example, a ToDate at 00:00 becomes 23:59:59.999 of the same day, which
				// makes the whole day inclusive. A ToDate given alone is used as it is, with no
				// such extension.
				if (filter.ToDate.HasValue)
				{
					conditions.Add("(CreationDate BETWEEN @fromDate AND @toDate)");
					dbDataParameter = DataSource.CreateParameter("@fromDate", DbType.DateTime, filter.FromDate.Value);
					dbDataParameters.Add(dbDataParameter);

					dbDataParameter = DataSource.CreateParameter("@toDate", DbType.DateTime,
						filter.ToDate.Value.AddDays(1).AddMilliseconds(-1));
					dbDataParameters.Add(dbDataParameter);
				}
				else
				{
					conditions.Add("(CreationDate >= @fromDate)");
					dbDataParameter = DataSource.CreateParameter("@fromDate", DbType.DateTime,
						filter.FromDate.Value);
					dbDataParameters.Add(dbDataParameter);
				}
			}
			else if (filter.ToDate.HasValue)
			{
				conditions.Add("(CreationDate <= @toDate)");
				var dbDataParameter = DataSource.CreateParameter("@toDate", DbType.DateTime, filter.ToDate.Value);
				dbDataParameters.Add(dbDataParameter);
			}

			// A virtual hook; the default implementation adds the repository condition.
			AddCustomWhereFilters(filter, conditions, dbDataParameters);

			var sql = "SELECT * FROM {0}LogMessage";
			// Aggregate is reached only when at least one condition exists, since it throws on an
			// empty sequence.
			if (conditions.Count > 0) sql = sql + " WHERE " + conditions.Aggregate((current, next) => current + " AND " + next);

			var dt = DataSource.GetData(string.Format(sql, DataSource.SQLTablePrefix), dbDataParameters.ToArray());
			return ToLogMessageEntities(dt);
		}


		public override string[] GetUserNames()
		{
			return SelectDistinctFromLog("UserName");
		}

		/// <summary>
		/// Closes a logged session by updating the row whose ID equals info.ResultID, which is the
		/// ID that InsertLog(LogConnectionOpenedInfo) writes. Once EndDateTime or ManualEndDateTime
		/// is set, the row drops out of the opened-connection queries. Errors are logged when
		/// HandleException is set and are always rethrown.
		/// </summary>
		public override void LogConnectionClosed(LogConnectionClosedInfo info)
		{
			if (OfflineManager.IsOffline)
				return;

			if (info == null)
				return;

			object manualEndDateTime = DBNull.Value;
			string manualClosedBy = null;
			// For any close mode other than normal, the row gets a manual end and the current
			// Windows user as the one who closed it. info.EndDateTime is used as the manual end
			// time.
			if (info.CloseMode != LogConnectionClosedMode.NormalMode)
			{
				manualEndDateTime = info.EndDateTime;
				manualClosedBy = SecurityManager.CurrentWindowsUserName;
			}

			var param = new[]
			{
				DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
				DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
				DataSource.CreateParameter("@ManualEndDateTime", manualEndDateTime),
				DataSource.CreateParameter("@ManualClosedBy", SubDataSource.ToDBString(manualClosedBy, 256)),
				DataSource.CreateParameter("@CloseMode", info.CloseMode),
				DataSource.CreateParameter("@ClosePrompt", info.ClosePrompt),
				DataSource.CreateParameter("@ActiveTime", info.ActiveTime),
				DataSource.CreateParameter("@TicketNumber", info.TicketNumber),
				DataSource.CreateParameter("@HasRecording", info.HasSessionRecording),
				DataSource.CreateParameter("@ID", info.ResultID)
			};

			try
			{
				DataSource.ExecuteNonQuery($@"UPDATE {DataSource.SQLTablePrefix}ConnectionLog
SET 
  EndDateTime = ?, 
  EndDateTimeUTC = ?, 
  ManualEndDateTime = ?, 
  ManualClosedBy = ?, 
  CloseMode = ?,
  ClosePrompt = ?,
  ActiveTime = ?,
  TicketNumber = ?,
  HasRecording = ?
WHERE ID = ?", param);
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
		/// Inserts one session recording row from named attributes of info. HashValue is decoded
		/// from Base64 into bytes, so a missing or malformed hash makes Convert.FromBase64String
		/// throw, and that exception is logged silently with false returned. CreationDate is the
		/// client's current UTC time.
		/// </summary>
		public override bool SaveRecording(SessionRecordingInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return false;

			var dataSource = Parent as DatabaseConnectionDataSource;
			if (dataSource == null) return false;
			try
			{
				var param = new[] {
					dataSource.CreateParameter("@ConnectionLogID", info.GetAttribute("ConnectionLogID")),
					dataSource.CreateParameter("@RecordingType", info.GetAttribute("RecordingType")),
					dataSource.CreateParameter("@FileSize", info.GetAttribute("FileSize")),
					dataSource.CreateParameter("@ConnectionID", info.GetAttribute("ConnectionID")),
					dataSource.CreateParameter("@ItemIndex", info.GetAttribute("ItemIndex")),
					dataSource.CreateParameter("@Folder", info.GetAttribute("Folder")),
					dataSource.CreateParameter("@StartTime", info.GetAttribute("StartTime")),
					dataSource.CreateParameter("@Duration", info.GetAttribute("Duration")),
					dataSource.CreateParameter("@HashValue", Convert.FromBase64String(info.GetAttribute("HashValue"))),
					dataSource.CreateParameter("@Flags", info.GetAttribute("Flags")),
					dataSource.CreateParameter("@StorageType", info.GetAttribute("StorageType")),
					dataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
				};

				dataSource.ExecuteNonQuery($@"INSERT INTO {DataSource.SQLTablePrefix}SessionRecording (ConnectionLogID, RecordingType, FileSize, ConnectionID, ItemIndex, Folder, StartTime, Duration, HashValue, Flags, StorageType, CreationDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", param);
				return true;
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}

			return false;
		}

		/// <summary>
		/// Rewrites the editable fields of an existing log row, matched by its ID. Failures are
		/// logged silently and are not rethrown, unlike the connection log inserts.
		/// </summary>
		public override void UpdateLog(ConnectionLogEntity connectionLog)
		{
			if (OfflineManager.IsOffline || connectionLog == null)
				return;

			var param = new[]
			{
				DataSource.CreateParameter("@Status", SubDataSource.ToDBString(connectionLog.Status, 50)),
				DataSource.CreateParameter("@Comment", connectionLog.Comment),
				DataSource.CreateParameter("@Prompt", connectionLog.Prompt),
                DataSource.CreateParameter("@ClosePrompt", connectionLog.ClosePrompt),
                DataSource.CreateParameter("@TicketNumber", connectionLog.TicketNumber),
                DataSource.CreateParameter("@ID", connectionLog.ID),
			};

			try
			{
				DataSource.ExecuteNonQuery($@"UPDATE {DataSource.SQLTablePrefix}ConnectionLog
SET 
  Status = ?, 
  Comment = ?, 
  Prompt = ?, 
  ClosePrompt = ?,
  TicketNumber = ?
WHERE ID = ?", param);
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// Turns each DataRow into an entity through FromDataRow, keeping row order; a null table
		/// gives an empty array.
		/// </summary>
		protected static LogMessageEntity[] ToLogMessageEntities(DataTable dataTable)
		{
			if (dataTable == null) return new LogMessageEntity[0];

			var logMessageEntities = new List<LogMessageEntity>();
			foreach (DataRow item in dataTable.Rows)
			{
				var logMessageEntity = new LogMessageEntity();
				logMessageEntity.FromDataRow(item);
				logMessageEntities.Add(logMessageEntity);
			}

			return logMessageEntities.ToArray();
		}

		/// <summary>
		/// Same conversion for recording episodes, one entity per grouped row from
		/// GetRecordingEpisodes.
		/// </summary>
		protected static SessionRecordingEpisodeEntity[] ToSessionRecordingEpisodeEntity(DataTable dataTable)
		{
			if (dataTable == null) return new SessionRecordingEpisodeEntity[0];

			var logRecordingEntities = new List<SessionRecordingEpisodeEntity>();
			foreach (DataRow item in dataTable.Rows)
			{
				var logMessageEntity = new SessionRecordingEpisodeEntity();
				logMessageEntity.FromDataRow(item);
				logRecordingEntities.Add(logMessageEntity);
			}

			return logRecordingEntities.ToArray();
		}
		
		/// <summary>
		/// Adds the repository condition for GetServerLogs using named parameters; null
		/// RepositoryID values are compared as the default repository, and a whitespace-only filter
		/// value selects the default repository.
		/// </summary>
		protected virtual void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
            if (!string.IsNullOrEmpty(filter.RepositoryID))
            {
                conditions.Add($"{DataSource.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID");
                dbDataParameters.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));

				var repositoryId = SubDataSource.ToDBGuid(
					string.IsNullOrWhiteSpace(filter.RepositoryID) ? 
						ConnectionDefinitionManager.DefaultRepositoryID.ToString() : 
						filter.RepositoryID);

				dbDataParameters.Add(DataSource.CreateParameter("@RepositoryID", repositoryId));
            }
        }

		/// <summary>
		/// Writes a server log message. A null Message skips the write, and database errors are
		/// logged silently instead of being rethrown, unlike the connection log overloads.
		/// </summary>
		protected override void InsertLog(LogServerInfo info)
		{
			if (OfflineManager.IsOffline)
				return;

			if (info.Message == null)
				return;

			try
			{
				var param = new[] {
					DataSource.CreateParameter("@Message", info.Message),
					DataSource.CreateParameter("@UserName", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
					DataSource.CreateParameter("@Title", SubDataSource.ToDBString(info.Title, 100)),
					DataSource.CreateParameter("@Category", info.MessageCategory),
					DataSource.CreateParameter("@MessageType", info.MessageType),
					DataSource.CreateParameter("@ServerName", SubDataSource.ToDBString(Environment.MachineName, 256)),
					DataSource.CreateParameter("@UserID", string.IsNullOrEmpty(SecurityManager.UserInfoID.ToString()) ? null : SubDataSource.ToDBString(SecurityManager.UserInfoID)),
					DataSource.CreateParameter("@ContextID", info.ContextID),
					DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
				};

				DataSource.ExecuteNonQuery($@"INSERT INTO {DataSource.SQLTablePrefix}LogMessage (Message, UserName, Title, Category, MessageType, ServerName, UserID, ContextID, CreationDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", param);
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}
		
		/// <summary>
		/// Logs a macro, script or tool run against a connection. MessageType is fixed to
		/// MacroScript, there is no end time, and SupportClose is false, so the row never appears
		/// in the opened-connection queries. info.Connection must not be null because its members
		/// are read directly.
		/// </summary>
		protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			var connection = info.Connection;
			var securityGroup = GetSecurityGroup(connection);
			
			var param = new[] {
				DataSource.CreateParameter("@ID", Guid.NewGuid()),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message, 0)),
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.MacroScript),
				DataSource.CreateParameter("@ConnectionName", SubDataSource.ToDBString(GetConnectionName(connection), 512)),
				DataSource.CreateParameter("@ConnectionTypeName", SubDataSource.ToDBString(connection.ConnectionTypeName, 512)),
				DataSource.CreateParameter("@ConnectionID", connection.ID),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", DBNull.Value),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
				DataSource.CreateParameter("@GroupName", SubDataSource.ToDBString(GetConnectionGroup(connection))),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", SubDataSource.ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
				DataSource.CreateParameter("@Prompt", DBNull.Value),
				DataSource.CreateParameter("@SecurityGroup", securityGroup),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", false),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", DBNull.Value),
				DataSource.CreateParameter("@HostName", SubDataSource.ToDBString(connection.HostExpanded, 256)),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", DBNull.Value),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", DBNull.Value),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@IsPrivate", connection.IsPrivate),
			};

			// HandleException decides only whether the error is logged; the exception is always
			// rethrown to the caller.
			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// Logs an administration audit event. Every connection column is null, which is how
		/// GetAdministrationLog finds these rows. A non-empty Name is appended in brackets; for
		/// example, message "Deleted" with name "X" is stored as "Deleted [X]".
		/// </summary>
		protected override void InsertLog(LogAdministrationAuditInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			var name = !string.IsNullOrEmpty(info.Name) ? " [" + info.Name + "]" : string.Empty;

			var param = new[] {
				DataSource.CreateParameter("@ID", Guid.NewGuid()),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message + name, 0)),
				DataSource.CreateParameter("@MessageType", info.LogMessage),
				DataSource.CreateParameter("@ConnectionName", DBNull.Value),
				DataSource.CreateParameter("@ConnectionTypeName", DBNull.Value),
				DataSource.CreateParameter("@ConnectionID", DBNull.Value),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", DBNull.Value),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
				DataSource.CreateParameter("@GroupName", DBNull.Value),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment, 0)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", DBNull.Value),
				DataSource.CreateParameter("@Prompt", DBNull.Value),
				DataSource.CreateParameter("@SecurityGroup", DBNull.Value),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", false),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", DBNull.Value),
				DataSource.CreateParameter("@HostName", DBNull.Value),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", DBNull.Value),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", DBNull.Value),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
				DataSource.CreateParameter("@IsPrivate", false),
			};

			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// Logs a generic connection event, using the message type passed by the caller and the
		/// start and end times carried by info; SupportClose is false. info.Connection must not be
		/// null.
		/// </summary>
		protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			var connection = info.Connection;
			var securityGroup = GetSecurityGroup(connection);

			var param = new[] {
				DataSource.CreateParameter("@ID", Guid.NewGuid()),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message, 0)),
				DataSource.CreateParameter("@MessageType", connectionLogMessage),
				DataSource.CreateParameter("@ConnectionName", SubDataSource.ToDBString(GetConnectionName(connection), 512)),
				DataSource.CreateParameter("@ConnectionTypeName", SubDataSource.ToDBString(connection.ConnectionTypeName, 512)),
				DataSource.CreateParameter("@ConnectionID", connection.ID),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
				DataSource.CreateParameter("@GroupName", SubDataSource.ToDBString(GetConnectionGroup(connection))),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", SubDataSource.ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
				DataSource.CreateParameter("@Prompt", info.Prompt),
				DataSource.CreateParameter("@SecurityGroup", securityGroup),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", false),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", DBNull.Value),
				DataSource.CreateParameter("@HostName", SubDataSource.ToDBString(connection.HostExpanded, 256)),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", DBNull.Value),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", info.TicketNumber),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@IsPrivate", connection.IsPrivate),
			};

			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// Logs the close of a VPN with the CloseVPN type and the end times from info.
		/// </summary>
		protected override void InsertLog(LogVPNClosedInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			var connection = info.Connection;
			var securityGroup = GetSecurityGroup(connection);

			var param = new[] {
				DataSource.CreateParameter("@ID", Guid.NewGuid()),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message, 0)),
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.CloseVPN),
				DataSource.CreateParameter("@ConnectionName", SubDataSource.ToDBString(GetConnectionName(connection), 512)),
				DataSource.CreateParameter("@ConnectionTypeName", SubDataSource.ToDBString(connection.ConnectionTypeName, 512)),
				DataSource.CreateParameter("@ConnectionID", connection.ID),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
				DataSource.CreateParameter("@GroupName", SubDataSource.ToDBString(GetConnectionGroup(connection))),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", SubDataSource.ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
				DataSource.CreateParameter("@Prompt", DBNull.Value),
				DataSource.CreateParameter("@SecurityGroup", securityGroup),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", false),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", DBNull.Value),
				DataSource.CreateParameter("@HostName", SubDataSource.ToDBString(connection.HostExpanded, 256)),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", DBNull.Value),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", DBNull.Value),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@IsPrivate", connection.IsPrivate),
			};

			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// Logs the opening of a VPN with the OpenVPN type and no end time.
		/// </summary>
		protected override void InsertLog(LogVPNOpenedInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			var connection = info.Connection;
			var securityGroup = GetSecurityGroup(connection);

			var param = new[] {
				DataSource.CreateParameter("@ID", Guid.NewGuid()),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message, 0)),
				DataSource.CreateParameter("@MessageType", ConnectionLogMessage.OpenVPN),
				DataSource.CreateParameter("@ConnectionName", SubDataSource.ToDBString(GetConnectionName(connection), 512)),
				DataSource.CreateParameter("@ConnectionTypeName", SubDataSource.ToDBString(connection.ConnectionTypeName, 512)),
				DataSource.CreateParameter("@ConnectionID", connection.ID),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", DBNull.Value),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
				DataSource.CreateParameter("@GroupName", SubDataSource.ToDBString(GetConnectionGroup(connection))),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", SubDataSource.ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
				DataSource.CreateParameter("@Prompt", DBNull.Value),
				DataSource.CreateParameter("@SecurityGroup", securityGroup),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", false),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", DBNull.Value),
				DataSource.CreateParameter("@HostName", SubDataSource.ToDBString(connection.HostExpanded, 256)),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", DBNull.Value),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", DBNull.Value),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@IsPrivate", connection.IsPrivate),
			};

			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// Logs an opened session. The row ID is info.ResultID, which is what lets
		/// LogConnectionClosed update this same row later. SupportClose comes from info, and only
		/// rows with it set show up in the opened-connection queries. A missing Connection skips
		/// the write.
		/// </summary>
		protected override void InsertLog(LogConnectionOpenedInfo info)
		{
			if (OfflineManager.IsOffline || info == null)
				return;

			if (info.Connection == null)
				return;

			var connection = info.Connection;
			var securityGroup = GetSecurityGroup(connection);
			
			var param = new[] {
				DataSource.CreateParameter("@ID", info.ResultID),
				DataSource.CreateParameter("@Username", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
				DataSource.CreateParameter("@MachineName", SubDataSource.ToDBString(Environment.MachineName, 256)),
				DataSource.CreateParameter("@Message", SubDataSource.ToDBString(info.Message)),
				DataSource.CreateParameter("@MessageType", info.ConnectionLogMessage),
				DataSource.CreateParameter("@ConnectionName", SubDataSource.ToDBString(GetConnectionName(connection), 512)),
				DataSource.CreateParameter("@ConnectionTypeName", SubDataSource.ToDBString(connection.ConnectionTypeName, 512)),
				DataSource.CreateParameter("@ConnectionID", connection.ID),
				DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
				DataSource.CreateParameter("@EndDateTime", DBNull.Value),
				DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
				DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
				DataSource.CreateParameter("@GroupName", SubDataSource.ToDBString(GetConnectionGroup(connection))),
				DataSource.CreateParameter("@Comment", SubDataSource.ToDBString(info.Comment)),
				DataSource.CreateParameter("@LoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
				DataSource.CreateParameter("@ConnectionUserName", SubDataSource.ToDBString(info.ConnectionUserName, 256)),
				DataSource.CreateParameter("@Prompt", SubDataSource.ToDBString(info.Prompt)),
				DataSource.CreateParameter("@SecurityGroup", securityGroup),
				DataSource.CreateParameter("@Cost", DBNull.Value),
				DataSource.CreateParameter("@Data", DBNull.Value),
				DataSource.CreateParameter("@UserInfoID", SubDataSource.ToDBString(SecurityManager.UserInfoID)),
				DataSource.CreateParameter("@SupportClose", info.SupportClose),
				DataSource.CreateParameter("@CloseMode", DBNull.Value),
				DataSource.CreateParameter("@OpenMode", (int)info.OpenConnectionMode),
				DataSource.CreateParameter("@HostName", SubDataSource.ToDBString(connection.HostExpanded, 256)),
				DataSource.CreateParameter("@Application", SubDataSource.ToDBString(
					ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
				DataSource.CreateParameter("@Version", SubDataSource.ToDBString(ApplicationManager.Version, 100)),
				DataSource.CreateParameter("@IsEmbedded", info.IsEmbedded),
				DataSource.CreateParameter("@RepositoryID", SubDataSource.ToDBGuid(info.RepositoryID)),
				DataSource.CreateParameter("@TicketNumber", info.TicketNumber),
				DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@IsPrivate", connection.IsPrivate),
			};

			try
			{
				DataSource.ExecuteNonQuery(
					string.Format(SQL_INSERT, DataSource.SQLTablePrefix), param);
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
		/// startTag appends a trailing % and endTag prepends a leading one, and a % already in that
		/// position is not doubled. For example, "abc" gives "%abc%" and "abc%" also gives "%abc%".
		/// A null or empty value gives "%" when either flag is set and an empty string otherwise.
		/// </summary>
		protected virtual string LikeEscapeString(string value, bool startTag = true, bool endTag = true)
		{
			if (string.IsNullOrEmpty(value)) return startTag || endTag ? "%" : string.Empty;
			if (startTag) if (!value.EndsWith("%")) value = value + "%";
			if (endTag) if (!value.StartsWith("%")) value = "%" + value;
			return value;
		}

		/// <summary>
		/// Reads the distinct values of one ConnectionLog column for the current repository. A
		/// maxItems of -1 means no limit; any other value applies both the SQLTop prefix and the
		/// SQLLimit suffix, and the parent's dialect decides what each one emits. The field name is
		/// put into the text as it is, not bound as a parameter.
		/// </summary>
		protected string[] SelectDistinctFromLog(string fieldName, int maxItems = -1)
		{
			var sql = $@"SELECT DISTINCT {(maxItems == -1 ? string.Empty : DataSource.SQLTop(maxItems))}{fieldName} FROM {DataSource.SQLTablePrefix}ConnectionLog";
    
			var dbDataParameters = new List<IDbDataParameter>();
			sql = AddRepositoryCondition(sql, dbDataParameters);

			if (maxItems != -1)
			{
				sql += DataSource.SQLLimit(maxItems);
			}

			return DataSource.GetDataStrings(sql, dbDataParameters.ToArray());
		}

		/// <summary>
		/// Appends the repository test for Parent.RepositoryID. When ToDBGuid gives DBNull, the
		/// test is "RepositoryID IS NULL" and no parameter is added; otherwise a single positional
		/// parameter is added. The where flag chooses between starting the clause with WHERE and
		/// extending it with AND.
		/// </summary>
		private string AddRepositoryCondition(string sql, List<IDbDataParameter> dbDataParameters, bool @where = true)
		{
			var repositoryDbValue = SubDataSource.ToDBGuid(Parent.RepositoryID);
			sql += @where ? " WHERE " : " AND ";
			sql += repositoryDbValue == DBNull.Value ? "RepositoryID IS NULL" : "RepositoryID = ?";

			if (repositoryDbValue != DBNull.Value)
			{
				dbDataParameters.Add(DataSource.CreateParameter("@RepositoryID", repositoryDbValue));
			}

			return sql;
		}

		/// <summary>
		/// Builds the shared text for DeleteLogs and BackupLogs: a DELETE, or a SELECT in backup
		/// mode, of rows created on or before filter.Date, narrowed by the scope. With repository
		/// support, the table takes the alias cl and joins Repository as r; without it, no alias is
		/// used. A null data source gives an empty string, and a null filter is replaced by a
		/// default one.
		/// </summary>
		private string GetDeleteLogSql(DatabaseConnectionDataSource dataSource, DeleteConnectionLogFilter filter, bool backupMode, out List<IDbDataParameter> parameters)
		{
			parameters = new List<IDbDataParameter>();
			if (dataSource == null)
			{
				return string.Empty;
			}

			if (filter == null) filter = new DeleteConnectionLogFilter();
			
            string repositoryConditions = string.Empty;
            string objectPrefix = "cl";
            string tableAlias = objectPrefix + ".";
            
			if (dataSource.Security.IsRepositorySupported)
			{
				repositoryConditions = $"\r\n    LEFT OUTER JOIN {dataSource.SQLTablePrefix}Repository r on cl.RepositoryID = r.ID";
			}
            else
            {
                objectPrefix = string.Empty;
                tableAlias = string.Empty;
            }

			// Example with repository support, SpecificRepository scope and administration logs
			// included: "DELETE cl FROM ...ConnectionLog cl LEFT OUTER JOIN ...Repository r ...
			// WHERE (cl.CreationDate <= @Date) AND ((cl.RepositoryID = @RepositoryID AND
			// cl.ConnectionID IS NOT NULL) OR cl.ConnectionID IS NULL)".
			var sql = $@"{(backupMode ? "SELECT " + tableAlias + "*":"DELETE " + objectPrefix)}
FROM {dataSource.SQLTablePrefix}ConnectionLog {objectPrefix}{repositoryConditions}
WHERE ({tableAlias}CreationDate <= @Date)";
			parameters.Add(dataSource.CreateParameter("@Date", filter.Date));

			// Each scope case opens a "((" group that the final OR clause or the closing
			// parenthesis at the end closes.
			switch (filter.Scope)
			{
				case DeleteHistoryScope.SpecificRepository:
					if (dataSource.Security.IsRepositorySupported)
                    {
                        sql += " AND (("+tableAlias+"RepositoryID = @RepositoryID AND "+ tableAlias + "ConnectionID IS NOT NULL)";
					    parameters.Add(dataSource.CreateParameter("@RepositoryID", DataSource.RepositoryID));
                    }
                    else
                    {
                        sql += " AND (("+tableAlias+"ConnectionID IS NOT NULL)";
                    }

					break;
				case DeleteHistoryScope.AllRepository:
					sql += " AND ((r.ID IS NOT NULL AND cl.ConnectionID IS NOT NULL)";
					break;
				// JumpListOnly returns early and opens no group. With administration logs
				// included, only the date condition applies; otherwise rows with no connection are
				// kept.
				case DeleteHistoryScope.JumpListOnly:
					if (filter.IncludeAdministrationLogs)
					{
						return sql;
					}

					return sql + " AND cl.ConnectionID IS NOT NULL";
				// Binds the current repository in private vault mode and the user's info ID value
				// otherwise, the same choice DeleteHistory makes.
				case DeleteHistoryScope.PrivateVault:
				{
					if (dataSource.Security.IsPrivateVaultAsRepositorySupported)
					{
						sql += " AND ((cl.RepositoryID = @RepositoryID AND cl.ConnectionID IS NOT NULL)";

						if (DataSource.PrivateVaultMode)
						{
							parameters.Add(dataSource.CreateParameter("@RepositoryID", DataSource.RepositoryID));
						}
						else
						{
							parameters.Add(dataSource.CreateParameter("@RepositoryID", SecurityManager.UserInfoIDValue));
						}
					}
					else
					{
						sql += " AND ((" + tableAlias + "ConnectionID IS NOT NULL)";
					}
				}
					break;
				case DeleteHistoryScope.AllExceptPrivateVaultAndRepository:
				{
					if (dataSource.Security.IsPrivateVaultAsRepositorySupported)
					{
						sql += " AND ((r.ID IS NULL AND cl.ConnectionID IS NOT NULL)";
					}
					else
					{
						sql += " AND ((" + tableAlias + "ConnectionID IS NOT NULL)";
					}
				}
					break;
			}
			
			// Administration rows have no ConnectionID, so including them adds an OR branch inside
			// the open group before closing it.
			if (filter.IncludeAdministrationLogs)
			{
				return sql + $" OR {tableAlias}ConnectionID IS NULL)";
			}

			return sql + ")";
		}
	}
}
