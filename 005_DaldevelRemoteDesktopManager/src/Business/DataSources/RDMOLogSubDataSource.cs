/*
 * Connects connection logging and entry version history to a remote web client that the parent
 * data source exposes, with the parent cast to RDMOConnectionDataSource. Every server call is
 * passed as a lambda to the parent's HandleWebException, and the Data member of the response is
 * unwrapped. Many members return early with null, an empty array, false or nothing while
 * OfflineManager reports offline, but the name lists, GetOpenedConnections and UpdateLog skip that
 * check. Each InsertLog overload fills a LogEntryEntity for one kind of event and passes it to
 * AddLogEntry. AddLogEntry sends nothing unless IsSupported, which depends only on
 * DataSourceAllowConnectionLogs. GetLog turns the returned XML into a DataTable, converts its two
 * UTC date columns and hands the rows to a converter.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMOLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// XmlIgnore leaves this flag out of XML serialization of the object, so its value is set
        /// only at runtime. It is the only input to IsSupported.
        /// </summary>
        [XmlIgnore]
        public bool DataSourceAllowConnectionLogs
        {
            get;
            set;
        }
        public override bool IsDeleteLogSupported { get { return false; } }
        public override bool IsGetOpenedConnectionsFromAllVaultsSupported { get { return false; } }
        /// <summary>
        /// When false, AddLogEntry, UpdateLog and the VPN closed overload return without contacting
        /// the server. Read methods still query it.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                return DataSourceAllowConnectionLogs;
            }
        }
        public override bool IsVersionHistoryDeleteSupported { get { return true; } }
        public override bool IsVersionHistorySupported { get { return true; } }

        /// <summary>
        /// Uses an `as` cast, so any parent of another type gives null here. Every member below
        /// that touches DataSource would then throw NullReferenceException.
        /// </summary>
        protected RDMOConnectionDataSource DataSource { get { return this.Parent as RDMOConnectionDataSource; } }

        /// <summary>
        /// Returns true only when the server answers SaveResult.Modified. A null result or any
        /// other SaveResult gives false, and so does being offline.
        /// </summary>
        public override bool DeleteHistory(DeleteHistoryFilter filter)
        {
            if (OfflineManager.IsOffline)
                return false;

            SaveInfoEntity result = this.DataSource.HandleWebException(() =>
            {
                // The filter is dereferenced inside the lambda, so a null filter fails in there
                // rather than before the call.
                return this.DataSource.Client.DeleteHistory(filter.ConnectionID, filter.HistoryID, filter.ModifiedDate);
            });

            return result != null && result.Result == SaveResult.Modified;
        }


        /// <summary>
        /// Uses no offline check. The `?.` turns a null response into a null array instead of
        /// throwing.
        /// </summary>
        public override string[] GetGroupNames()
        {
            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetGroupNames()?.Data; });
        }

        /// <summary>
        /// Returns null when offline, not an empty array as GetLog does, so callers must handle
        /// null.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistory(System.Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return null;

            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetHistory(connectionID)?.Data; });
        }

        /// <summary>
        /// Fetches a stored version of a connection as encrypted serialized text, decrypts it and
        /// deserializes it.
        /// </summary>
        public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            if (OfflineManager.IsOffline)
                return null;

            string data = this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetHistoryData(connectionID, historyID).Data; });

            // Both null and empty payloads return null before decryption is attempted.
            if (String.IsNullOrEmpty(data))
                return null;

            // Decryption gets the parent data source and the connection id as context. The plain
            // text is then loaded as a Connection, and the `as` cast gives null if the result is
            // another type.
            data = this.DataSource.Engine.SecurityProvider.Decrypt(this.Parent, connectionID, data);

            return SerializationManager.LoadObjectFromString(data, typeof(Connection)) as Connection;
        }

        /// <summary>
        /// Lists history entries of deleted connections. It returns null when offline.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            if (OfflineManager.IsOffline)
                return null;

            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetHistoryDeleted()?.Data; });
        }


        /// <summary>
        /// Offline gives an empty array here, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        public override Daldevel.RemoteDesktopManager.Business.Entities.ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            // Every field of the caller's filter is copied one to one, including both the local
            // and the UTC date bounds, and the server applies them.
            LogFilterEntity rdmoLogFilter = new LogFilterEntity();
            rdmoLogFilter.ConnectionId = filter.ConnectionID;
            rdmoLogFilter.StartDate = filter.StartDate;
            rdmoLogFilter.EndDate = filter.EndDate;
            rdmoLogFilter.StartDateUTC = filter.StartDateUTC;
            rdmoLogFilter.EndDateUTC = filter.EndDateUTC;
            rdmoLogFilter.LoggedUserName = filter.LoggedUserName;
            rdmoLogFilter.MachineName = filter.MachineName;
            rdmoLogFilter.ConnectionName = filter.ConnectionName;
            rdmoLogFilter.UserName = filter.UserName;
            rdmoLogFilter.GroupName = filter.GroupName;
            rdmoLogFilter.Message = filter.Message;
            rdmoLogFilter.Comment = filter.Comment;
            rdmoLogFilter.Prompt = filter.Prompt;
            rdmoLogFilter.TicketNumber = filter.TicketNumber;



            // On success, the Data of the returned entity holds the log rows as an XML string.
            LogEntriesEntity logEntries = this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetLogEntries(rdmoLogFilter)?.Data; });

            // With no entities or empty XML the table stays without rows, so the loop does nothing
            // and the converter gets an empty table.
            DataTable dt = new DataTable();
            if (logEntries != null && !string.IsNullOrEmpty(logEntries.Data))
            {
                StringReader sr = new StringReader(logEntries.Data);
                dt.ReadXml(sr);
            }

            // Each row must have StartDateTimeUTC and EndDateTimeUTC columns, or the DataRow
            // indexer throws ArgumentException. A DBNull cell becomes an empty string, TryParse
            // fails on it, and the cell is left unchanged.
            foreach (DataRow dr in dt.Rows)
            {
                DateTime startdatetime;
                // A text without an offset parses as Unspecified kind, and ToUniversalTime treats
                // that as local time. For example, 10:00 read on a machine at UTC+2 becomes 08:00.
                // A text with an offset parses to local time and converts back to the instant it
                // names.
                if (DateTime.TryParse(dr["StartDateTimeUTC"].ToString(), out startdatetime))
                {
                    dr["StartDateTimeUTC"] = startdatetime.ToUniversalTime();
                }

                DateTime enddatetime;
                if (DateTime.TryParse(dr["EndDateTimeUTC"].ToString(), out enddatetime))
                {
                    dr["EndDateTimeUTC"] = enddatetime.ToUniversalTime();
                }
            }
            // The conversion of rows to entities is done entirely by LogConnectionHelper... (see
            // below)
            return LogConverterHelper.ToConnectionLogEntities(dt);
        }

        public override string[] GetMachineNames()
        {
            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetMachineNames()?.Data; });
        }

        /// <summary>
        /// Returns an empty array when offline, the same as GetLog.
        /// </summary>
        public override Daldevel.RemoteDesktopManager.Business.Entities.ConnectionLogEntity[] GetOpenedConnectionInfo(System.Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetOpenedConnectionInfo(connectionID)?.Data; });
        }

        /// <summary>
        /// Uses no offline check, unlike GetOpenedConnectionInfo.
        /// </summary>
        public override Daldevel.RemoteDesktopManager.Business.Entities.ConnectionLogEntity[] GetOpenedConnections()
        {
            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetOpenedConnections()?.Data; });
        }

        public override string[] GetUserNames()
        {
            return this.DataSource.HandleWebException(() => { return this.DataSource.Client.GetUserNames()?.Data; });
        }

        /// <summary>
        /// Sends the end of a logged session as an update to an existing entry. IsSupported is not
        /// checked here.
        /// </summary>
        public override void LogConnectionClosed(LogConnectionClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.DataSource.HandleWebException(() =>
            {
                // `new Guid` throws if ResultID is null or not a valid GUID string. An EndDateTime
                // left null falls back to the local DateTime.Now. The server response is
                // discarded.
                return this.DataSource.Client.UpdateLogEntry4(new Guid(info.ResultID), info.EndDateTime ?? DateTime.Now, info.ClosePrompt);
            });
        }

        /// <summary>
        /// Gated by IsSupported rather than by offline state. The entity is mapped by
        /// RDMOBusinessHelper and sent whole.
        /// </summary>
        public override void UpdateLog(Daldevel.RemoteDesktopManager.Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (!this.IsSupported || connectionLog == null)
                return;

            LogEntryEntity rdmoLogEntry = RDMOBusinessHelper.ToLogEntryEntity(connectionLog);

            this.DataSource.HandleWebException(() => { return this.DataSource.Client.UpdateLogEntry3(rdmoLogEntry); });
        }

        /// <summary>
        /// Checks IsSupported before building the entry, while the other overloads rely on the same
        /// check in AddLogEntry. The entry carries the start time from info and leaves EndDateTime
        /// null.
        /// </summary>
        protected override void InsertLog(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null || !this.IsSupported)
                return;

            Connection connection = info.Connection;
            // The security group comes back as object. Any value that is not a string becomes null
            // through the `as` cast.
            var securityGroup = GetSecurityGroup(connection) as string;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            // A new id is made on each call, so repeated calls create separate entries and never
            // overwrite one.
            rdmoLogEntry.ID = System.Guid.NewGuid();
            // User and machine come from the current process environment, not from info.
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = ConnectionLogMessage.VPNClosed;
            rdmoLogEntry.ConnectionName = GetConnectionName(connection);
            rdmoLogEntry.ConnectionTypeName = connection.ConnectionTypeName;
            rdmoLogEntry.ConnectionID = connection.ID;
            rdmoLogEntry.Comment = info.Comment;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            rdmoLogEntry.EndDateTime = null;
            rdmoLogEntry.GroupName = GetConnectionGroup(connection);
            rdmoLogEntry.Prompt = null;
            rdmoLogEntry.SecurityGroup = securityGroup;
            rdmoLogEntry.SupportClose = null;
            rdmoLogEntry.CloseMode = null;
            rdmoLogEntry.OpenMode = null;
            rdmoLogEntry.HostName = connection.Host;
            rdmoLogEntry.IsEmbedded = null;
            rdmoLogEntry.TicketNumber = null;
            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// Same mapping as the VPN closed overload except for the message type.
        /// </summary>
        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection connection = info.Connection;
            var securityGroup = GetSecurityGroup(connection) as string;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            rdmoLogEntry.ID = System.Guid.NewGuid();
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = ConnectionLogMessage.VPNOpened;
            rdmoLogEntry.ConnectionName = GetConnectionName(connection);
            rdmoLogEntry.ConnectionTypeName = connection.ConnectionTypeName;
            rdmoLogEntry.ConnectionID = connection.ID;
            rdmoLogEntry.Comment = info.Comment;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            rdmoLogEntry.EndDateTime = null;
            rdmoLogEntry.GroupName = GetConnectionGroup(connection);
            rdmoLogEntry.Prompt = null;
            rdmoLogEntry.SecurityGroup = securityGroup;
            rdmoLogEntry.SupportClose = null;
            rdmoLogEntry.CloseMode = null;
            rdmoLogEntry.OpenMode = null;
            rdmoLogEntry.HostName = connection.Host;
            rdmoLogEntry.IsEmbedded = null;
            rdmoLogEntry.TicketNumber = null;
            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// An audit event has no connection. Connection fields are set to empty strings and
        /// ConnectionID to Guid.Empty, and the message type comes from info.LogMessage.
        /// </summary>
        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            rdmoLogEntry.ID = System.Guid.NewGuid();
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = info.LogMessage;
            rdmoLogEntry.ConnectionName = string.Empty;
            rdmoLogEntry.ConnectionTypeName = string.Empty;
            rdmoLogEntry.ConnectionID = System.Guid.Empty;
            rdmoLogEntry.Comment = info.Comment;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            rdmoLogEntry.EndDateTime = null;
            rdmoLogEntry.GroupName = string.Empty;
            rdmoLogEntry.Prompt = null;
            rdmoLogEntry.SecurityGroup = string.Empty;
            rdmoLogEntry.SupportClose = null;
            rdmoLogEntry.CloseMode = null;
            rdmoLogEntry.OpenMode = null;
            rdmoLogEntry.HostName = string.Empty;
            rdmoLogEntry.IsEmbedded = null;
            rdmoLogEntry.TicketNumber = null;
            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// Handles the connection events whose message type the caller passes in. info is read
        /// without a null check, so it must not be null.
        /// </summary>
        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline)
                return;

            Connection connection = info.Connection;
            var securityGroup = GetSecurityGroup(connection) as string;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            rdmoLogEntry.ID = System.Guid.NewGuid();
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = connectionLogMessage;
            rdmoLogEntry.ConnectionName = GetConnectionName(connection);
            rdmoLogEntry.ConnectionTypeName = connection.ConnectionTypeName;
            rdmoLogEntry.ConnectionID = connection.ID;
            rdmoLogEntry.Comment = info.Comment;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            // Of the overloads here, this one alone copies EndDateTime from info. SupportClose is
            // set to false.
            rdmoLogEntry.EndDateTime = info.EndDateTime;
            rdmoLogEntry.GroupName = GetConnectionGroup(connection);
            rdmoLogEntry.Prompt = null;
            rdmoLogEntry.SecurityGroup = securityGroup;
            rdmoLogEntry.SupportClose = false;
            rdmoLogEntry.CloseMode = null;
            rdmoLogEntry.OpenMode = null;
            rdmoLogEntry.HostName = connection.Host;
            rdmoLogEntry.IsEmbedded = null;
            rdmoLogEntry.TicketNumber = null;

            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// Records one macro, script or tool run for a connection with a fixed MacroScriptTool type
        /// and no end time.
        /// </summary>
        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection connection = info.Connection;
            var securityGroup = GetSecurityGroup(connection) as string;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            rdmoLogEntry.ID = System.Guid.NewGuid();
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = ConnectionLogMessage.MacroScriptTool;
            rdmoLogEntry.ConnectionName = GetConnectionName(connection);
            rdmoLogEntry.ConnectionTypeName = connection.ConnectionTypeName;
            rdmoLogEntry.ConnectionID = connection.ID;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            rdmoLogEntry.EndDateTime = null;
            rdmoLogEntry.GroupName = GetConnectionGroup(connection);
            rdmoLogEntry.Comment = info.Comment;
            rdmoLogEntry.Prompt = null;
            rdmoLogEntry.SecurityGroup = securityGroup;
            rdmoLogEntry.SupportClose = false;
            rdmoLogEntry.CloseMode = null;
            rdmoLogEntry.OpenMode = null;
            rdmoLogEntry.HostName = connection.Host;
            rdmoLogEntry.IsEmbedded = null;
            rdmoLogEntry.TicketNumber = null;
            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// Unlike the other overloads, this one fills Prompt, SupportClose, OpenMode, IsEmbedded
        /// and TicketNumber from info.
        /// </summary>
        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection connection = info.Connection;
            var securityGroup = GetSecurityGroup(connection) as string;

            LogEntryEntity rdmoLogEntry = new LogEntryEntity();
            // A ResultID given by the caller becomes the entry id, so the caller knows the id
            // before the entry exists. LogConnectionClosed later sends an id like this to
            // UpdateLogEntry4. Without a ResultID a new GUID is used.
            if (!info.ResultID.HasValue)
            {
                rdmoLogEntry.ID = System.Guid.NewGuid();
            }
            else
            {
                rdmoLogEntry.ID = info.ResultID.Value;
            }
            rdmoLogEntry.UserName = SecurityManager.CurrentWindowsUserName;
            rdmoLogEntry.MachineName = System.Environment.MachineName;
            rdmoLogEntry.Message = info.Message;
            rdmoLogEntry.MessageType = ConnectionLogMessage.ConnectionOpened;
            rdmoLogEntry.ConnectionName = GetConnectionName(connection);
            rdmoLogEntry.ConnectionTypeName = connection.ConnectionTypeName;
            rdmoLogEntry.ConnectionID = connection.ID;
            rdmoLogEntry.StartDateTime = info.StartDateTime;
            rdmoLogEntry.EndDateTime = null;
            rdmoLogEntry.GroupName = GetConnectionGroup(connection);
            rdmoLogEntry.Prompt = info.Prompt;
            rdmoLogEntry.SecurityGroup = securityGroup;
            rdmoLogEntry.SupportClose = info.SupportClose;
            rdmoLogEntry.CloseMode = null;
            // The open mode is stored as the integer value of the enum member.
            rdmoLogEntry.OpenMode = (int)info.OpenConnectionMode;
            rdmoLogEntry.HostName = connection.Host;
            rdmoLogEntry.IsEmbedded = info.IsEmbedded;
            rdmoLogEntry.TicketNumber = info.TicketNumber;
            AddLogEntry(rdmoLogEntry);
        }

        /// <summary>
        /// This is the single send point for every InsertLog overload. It is gated on IsSupported
        /// but not on offline state, and the server response is ignored.
        /// </summary>
        private void AddLogEntry(LogEntryEntity logEntry)
        {
            if (!IsSupported)
                return;

            this.DataSource.HandleWebException(() => { return this.DataSource.Client.AddLogEntry(logEntry); });
        }

        /// <summary>
        /// Truncates version history at a date on the server. It succeeds only when the server
        /// reports SaveResult.Modified, and it returns false when offline or when the result is
        /// null.
        /// </summary>
        private bool InternalTruncateHistory(DateTime date)
        {
            if (OfflineManager.IsOffline)
                return false;

            SaveInfoEntity result = this.DataSource.HandleWebException(() => { return this.DataSource.Client.TruncateHistory(date); });
            return result != null && result.Result == SaveResult.Modified;
        }
    }
}
