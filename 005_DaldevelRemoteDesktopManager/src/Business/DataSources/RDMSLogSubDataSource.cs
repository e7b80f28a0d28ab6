/*
 * Records and reads connection logs, history and audit entries for a server-backed connection data
 * source, passing each request to the parent data source's Client. Capability flags are fixed
 * values, except the all-vaults check, which asks the parent's version check. Most reads and
 * writes first test OfflineManager.IsOffline and then return null, an empty array or nothing. The
 * InsertLog overloads each build a new ConnectionLogEntity from an info object, take connection,
 * host, group and security-group fields from its Connection, and send it through AddLogEntry,
 * which only sends when IsSupported is true. Closing a connection adds no entry; it updates the
 * end time of the existing one.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.AttachmentManager;
using Daldevel.Utils;
using System;
using System.Collections.Concurrent;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// Fixed capability flags: delete-log and history clean-up report false, and every other
        /// flag except the all-vaults query reports true.
        /// </summary>
        public override bool IsAdministrationLogSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsDeleteLogSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsFlagAsClosedAutomaticallySupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsFlagAsClosedPermissionSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Decided by the parent's version check against the given version rather than a fixed
        /// value. GetOpenedConnectionsAllVaults does not read this flag itself, so callers must
        /// check it before calling.
        /// </summary>
        public override bool IsGetOpenedConnectionsFromAllVaultsSupported => this.DataSource.IsSupportedSinceVersion("2020.2.3.0", true);

        public override bool IsHistoryCleanUpSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsRemoteProfilerSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsServerLogSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSessionRecordingSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// AddLogEntry tests this flag before sending, so every InsertLog overload in this class
        /// relies on it being true.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsTicketNumberSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsVersionHistoryDeleteSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsVersionHistorySupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The as cast gives null when Parent is any other type, and every Client, ServerInfo or
        /// LoginInfo access below would then throw a NullReferenceException.
        /// </summary>
        protected RDMSConnectionDataSource DataSource
        {
            get
            {
                return this.Parent as RDMSConnectionDataSource;
            }
        }

        /// <summary>
        /// historyUuid is not passed on; the delete gets only the connection ID and the numeric
        /// history ID, with a null date.
        /// </summary>
        public override void DeleteHistoryLegacy(Guid connectionID, int historyID, Guid historyUuid)
        {
            this.InternalDeleteHistory(new Guid?(connectionID), new int?(historyID), null);
        }

        /// <summary>
        /// Passes null for the connection, the history ID and the date alike; what the server does
        /// with an all-null request is decided by the Client.
        /// </summary>
        public override void EntriesDeleteHistoryLegacy()
        {
            this.InternalEntriesDeleteHistory(new Guid?(), new int?(), null);
        }

        public override void EntriesDeleteHistoryLegacy(Guid connectionID)
        {
            this.InternalEntriesDeleteHistory(new Guid?(connectionID), new int?(), null);
        }

        /// <summary>
        /// Returns null when offline, unlike GetLog, which returns an empty array, so callers must
        /// handle both.
        /// </summary>
        public override ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            return this.DataSource.Client.GetAdministrationLogs(filter);
        }

        public override ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }


            return this.DataSource.Client.GetConnectionLastUsageLog();


        }

        /// <summary>
        /// No offline check here, so the Client call is made even when OfflineManager reports
        /// offline; the same holds for the machine and user name lists and the opened-connection
        /// queries.
        /// </summary>
        public override string[] GetGroupNames()
        {
            return this.DataSource.Client.GetGroupNames();
        }

        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            return this.DataSource.Client.GetHistory(connectionID);
        }

        /// <summary>
        /// historyUuid is ignored; the connection is looked up by connection ID and numeric history
        /// ID only.
        /// </summary>
        public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            return this.DataSource.Client.GetConnectionFromHistory(connectionID, historyID);
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            // The parent's current RepositoryID string is converted with ToGuid, so the request
            // names the repository the data source is connected to.
            return this.DataSource.Client.GetHistoryDeleted(this.DataSource.RepositoryID.ToGuid());
        }

        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            if (OfflineManager.IsOffline)
            {
                // An empty array, not null, is returned offline so callers can iterate the result
                // without a null check.
                return new ConnectionLogEntity[0];
            }

            // The Client takes a LogFilterEntity, so each LogFilter field is copied over by hand;
            // a field added to LogFilter reaches the server only once it is also copied here.
            LogFilterEntity fi = new LogFilterEntity();

            fi.ConnectionId = filter.ConnectionID;
            fi.StartDate = filter.StartDate;
            fi.EndDate = filter.EndDate;
            fi.StartDateUTC = filter.StartDateUTC;
            fi.EndDateUTC = filter.EndDateUTC;
            fi.LoggedUserName = filter.LoggedUserName;
            fi.MachineName = filter.MachineName;
            fi.ConnectionName = filter.ConnectionName;
            fi.UserName = filter.UserName;
            fi.GroupName = filter.GroupName;
            fi.Message = filter.Message;
            fi.Comment = filter.Comment;
            fi.Prompt = filter.Prompt;
            fi.ClosePrompt = filter.ClosePrompt;
            fi.TicketNumber = filter.TicketNumber;
            // RepositoryID is held as a string on LogFilter and converted with ToGuidNullable for
            // the server filter.
            fi.RepositoryID = filter.RepositoryID.ToGuidNullable();


            return this.DataSource.Client.GetLogEntries(fi);

        }

        /// <summary>
        /// A null filter returns null without contacting the server; there is no offline check.
        /// </summary>
        public override LoginAttemptEntity[] GetLoginAttempt(LoginAttemptFilterEntity filter)
        {
            if (filter == null)
            {
                return null;
            }

            return this.DataSource.Client.GetLoginAttempt(filter);
        }

        public override string[] GetMachineNames()
        {
            return this.DataSource.Client.GetMachineNames();
        }

        public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
            {
                return null;
            }

            return this.DataSource.Client.GetOpenedConnectionInfo(connectionID);
        }

        public override ConnectionLogEntity[] GetOpenedConnections()
        {
            return this.DataSource.Client.GetOpenedConnections();
        }

        public override ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            return this.DataSource.Client.GetOpenedConnectionsAllVaults();
        }

        /// <summary>
        /// Returns null both when the profiler is unsupported and when the Client call throws any
        /// exception, so a caller cannot tell those cases apart from an empty answer.
        /// </summary>
        public override string[] GetRemoteProfilerLogs()
        {
            if (!this.IsRemoteProfilerSupported)
            {
                return null;
            }
            try
            {
                return this.DataSource.Client.GetLogProfilers();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null filter gives null without a server call.
        /// </summary>
        public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            if (filter == null)
            {
                return null;
            }

            return this.DataSource.Client.GetLogMessages(filter);
        }

        public override string[] GetUserNames()
        {
            return this.DataSource.Client.GetUserNames();
        }

        /// <summary>
        /// Goes through InsertLog(LogConnectionInfo, ...), which repeats the null and offline
        /// checks and stamps the checked-in message type.
        /// </summary>
        public override void LogConnectionCheckedIn(Managers.LogConnectionCheckedInInfo info)
        {

            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            this.InsertLog(info, ConnectionLogMessage.ConnectionCheckedin);
        }

        public override void LogConnectionCheckedOut(LogConnectionCheckedOutInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            this.InsertLog(info, ConnectionLogMessage.ConnectionCheckedOut);
        }

        /// <summary>
        /// Unlike the other Log methods, closing inserts nothing; the existing entry is updated
        /// with an end time and the close prompt.
        /// </summary>
        public override void LogConnectionClosed(LogConnectionClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            // A missing EndDateTime falls back to DateTime.Now, the local time, not UTC.
            DateTime endDateTime = info.EndDateTime ?? DateTime.Now;

            this.DataSource.Client.UpdateLogEntryEnd(info, endDateTime, info.ClosePrompt);      
        }

        public override void LogRemoteRecordingInterrupted(LogRemoteRecordingInterruptedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            this.InsertLog(info, ConnectionLogMessage.SessionRecordingInterrupted);
        }

        /// <summary>
        /// Null entries are ignored; there is no offline check, so the update is sent whenever an
        /// entry is given.
        /// </summary>
        public override void UpdateLog(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
            {
                return;
            }

            this.DataSource.Client.UpdateLogEntry(connectionLog);
        }

        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            // When the server reports that it logs admin actions, only the connection added,
            // modified and deleted messages and the folder-created message are still written from
            // here; any other message returns without a log entry. When the flag is not true,
            // every message type is logged.
            if (this.DataSource.ServerInfo.SupportsServerAdminActionsLogging == true)
            {
                if (info.LogMessage != ConnectionLogMessage.ConnectionAdded &&
                    info.LogMessage != ConnectionLogMessage.ConnectionModified &&
                    info.LogMessage != ConnectionLogMessage.ConnectionDeleted &&
                    info.LogMessage != ConnectionLogMessage.ConnectionFolderCreated)
                {
                    return;
                }
            }

            ConnectionLogEntity log = new ConnectionLogEntity();

            // The info Name is appended in brackets when present: Message "Connection added" with
            // Name "Web01" gives "Connection added [Web01]"; a null or empty Name appends nothing.
            string name = !string.IsNullOrEmpty(info.Name) ? (" [" + info.Name + "]") : string.Empty;

            log.ID = System.Guid.NewGuid();
            // Username and MachineName describe the local client process, not the connection's
            // host.
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message + name;
            log.MessageType = (int)info.LogMessage;
            log.ConnectionName = string.Empty;
            log.ConnectionTypeName = string.Empty;
            // Audit entries are not tied to one connection: the ID is Guid.Empty and the name,
            // type, group and host are empty strings. SetRepositoryID is not called, so
            // RepositoryID and IsPrivate keep the entity's defaults.
            log.ConnectionID = Guid.Empty;
            log.ConnectionUsername = null;
            log.Comment = info.Comment;
            log.StartDateTime = info.StartDateTime;
            log.EndDateTime = null;
            log.GroupName = string.Empty;
            log.Prompt = null;
            log.SecurityGroup = null;
            log.SupportClose = null;
            log.CloseMode = null;
            log.OpenMode = null;
            log.HostName = string.Empty;
            log.IsEmbedded = null;
            log.TicketNumber = null;

            this.AddLogEntry(log);
        }

        /// <summary>
        /// A VPN close is written as a new entry with a null end time; it does not update the entry
        /// made when the VPN opened.
        /// </summary>
        protected override void InsertLog(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            // Connection is dereferenced without a check, so info.Connection must not be null here
            // or in the other connection-based overloads.
            Connection conn = info.Connection;

            ConnectionLogEntity log = new ConnectionLogEntity();

            log.ID = System.Guid.NewGuid();
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message;
            log.MessageType = (int)ConnectionLogMessage.VPNClosed;
            log.ConnectionName = GetConnectionName(conn);
            log.ConnectionTypeName = conn.ConnectionTypeName;
            log.ConnectionID = conn.ID;
            log.ConnectionUsername = ConnectionTypeManager.GetHostUserName(conn, false);
            log.Comment = info.Comment;
            log.StartDateTime = info.StartDateTime;
            log.EndDateTime = null;
            log.GroupName = GetConnectionGroup(conn);
            log.Prompt = null;
            log.SecurityGroup = GetSecurityGroupAsGuid(conn);
            log.SupportClose = null;
            log.CloseMode = null;
            log.OpenMode = null;
            log.HostName = conn.Host;
            log.IsEmbedded = null;
            log.TicketNumber = null;

            this.SetRepositoryID(info, log);

            this.AddLogEntry(log);
        }

        /// <summary>
        /// Builds the same entry as the VPN-closed overload, differing only in the VPNOpened
        /// message type.
        /// </summary>
        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            Connection conn = info.Connection;

            ConnectionLogEntity log = new ConnectionLogEntity();

            log.ID = System.Guid.NewGuid();
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message;
            log.MessageType = (int)ConnectionLogMessage.VPNOpened;
            log.ConnectionName = GetConnectionName(conn);
            log.ConnectionTypeName = conn.ConnectionTypeName;
            log.ConnectionID = conn.ID;
            log.ConnectionUsername = ConnectionTypeManager.GetHostUserName(conn, false);
            log.Comment = info.Comment;
            log.StartDateTime = info.StartDateTime;
            log.EndDateTime = null;
            log.GroupName = GetConnectionGroup(conn);
            log.Prompt = null;
            log.SecurityGroup = GetSecurityGroupAsGuid(conn);
            log.SupportClose = null;
            log.CloseMode = null;
            log.OpenMode = null;
            log.HostName = conn.Host;
            log.IsEmbedded = null;
            log.TicketNumber = null;

            this.SetRepositoryID(info, log);

            this.AddLogEntry(log);
        }

        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (info == null)
            {
                return;
            }

            // Attachment-updated and permissions-changed infos return before the offline check, so
            // they never produce an entry, whatever message is given.
            if (info is LogConnectionAttachmentUpdatedInfo || info is LogConnectionPermissionsChangedInfo)
            {
                return;
            }
            if (OfflineManager.IsOffline)
            {
                return;
            }

            Connection conn = info.Connection;

            ConnectionLogEntity log = new ConnectionLogEntity();

            log.ID = System.Guid.NewGuid();
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message;
            // The message type comes from the caller, which lets checked-in, checked-out and
            // recording-interrupted events share this builder.
            log.MessageType = (int)connectionLogMessage;
            log.ConnectionName = GetConnectionName(conn);
            log.ConnectionTypeName = conn.ConnectionTypeName;
            log.ConnectionID = conn.ID;
            log.ConnectionUsername = ConnectionTypeManager.GetHostUserName(conn, false);
            log.StartDateTime = info.StartDateTime;
            // This overload copies EndDateTime and Prompt from the info, whereas the VPN and macro
            // overloads always leave them null.
            log.EndDateTime = info.EndDateTime;
            log.Comment = info.Comment;
            log.GroupName = GetConnectionGroup(conn);
            log.Prompt = info.Prompt;
            log.SecurityGroup = GetSecurityGroupAsGuid(conn);
            log.SupportClose = false;
            log.CloseMode = null;
            log.OpenMode = null;
            log.HostName = conn.Host;
            log.IsEmbedded = null;
            log.TicketNumber = null;

            this.SetRepositoryID(info, log);

            this.AddLogEntry(log);
        }

        /// <summary>
        /// A macro, script or tool run is logged against its connection with the fixed executed
        /// message type and SupportClose false.
        /// </summary>
        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            Connection conn = info.Connection;

            ConnectionLogEntity log = new ConnectionLogEntity();

            log.ID = System.Guid.NewGuid();
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message;
            log.MessageType = (int)ConnectionLogMessage.ConnectionMacroScriptToolExecuted;
            log.ConnectionName = GetConnectionName(conn);
            log.ConnectionTypeName = conn.ConnectionTypeName;
            log.ConnectionID = conn.ID;
            log.ConnectionUsername = ConnectionTypeManager.GetHostUserName(conn, false);
            log.StartDateTime = info.StartDateTime;
            log.EndDateTime = null;
            log.GroupName = GetConnectionGroup(conn);
            log.Comment = info.Comment;
            log.Prompt = null;
            log.SecurityGroup = GetSecurityGroupAsGuid(conn);
            log.SupportClose = false;
            log.CloseMode = null;
            log.OpenMode = null;
            log.HostName = conn.Host;
            log.IsEmbedded = null;
            log.TicketNumber = null;

            this.SetRepositoryID(info, log);

            this.AddLogEntry(log);
        }

        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            Connection conn = info.Connection;

            ConnectionLogEntity log = new ConnectionLogEntity();

            // A caller-supplied ResultID is reused when present, so the entry's ID is known before
            // it is sent; otherwise a fresh Guid is generated.
            if (!info.ResultID.HasValue)
            {
                log.ID = System.Guid.NewGuid();
            }
            else
            {
                log.ID = info.ResultID.Value;
            }
            log.Username = SecurityManager.CurrentWindowsUserName;
            log.MachineName = Environment.MachineName;
            log.Message = info.Message;
            // Unlike the other overloads, the message type is read from the info itself rather
            // than fixed here.
            log.MessageType = (int)info.ConnectionLogMessage;
            log.ConnectionName = GetConnectionName(conn);
            log.ConnectionTypeName = conn.ConnectionTypeName;
            log.ConnectionID = conn.ID;
            log.ConnectionUsername = ConnectionTypeManager.GetHostUserName(conn, false);
            log.StartDateTime = info.StartDateTime;
            log.EndDateTime = null;
            log.Comment = info.Comment;
            log.GroupName = GetConnectionGroup(conn);
            log.Prompt = info.Prompt;
            log.SecurityGroup = GetSecurityGroupAsGuid(conn);
            log.SupportClose = info.SupportClose;
            log.CloseMode = null;
            // The open-mode enum is stored as its integer value; SupportClose, IsEmbedded and
            // TicketNumber are also copied only in this overload.
            log.OpenMode = (int)(info.OpenConnectionMode);
            log.HostName = conn.Host;
            log.IsEmbedded = info.IsEmbedded;
            log.TicketNumber = info.TicketNumber;

            this.SetRepositoryID(info, log);

            this.AddLogEntry(log);

        }

        /// <summary>
        /// The single send point for every InsertLog overload; when IsSupported is false the entry
        /// is dropped silently.
        /// </summary>
        private void AddLogEntry(ConnectionLogEntity logEntry)
        {
            if (!IsSupported)
            {
                return;
            }

            this.DataSource.Client.AddLogEntry(logEntry);
        }


        /// <summary>
        /// The date parameter defaults to null, and both callers in this class pass null
        /// explicitly.
        /// </summary>
        private void InternalDeleteHistory(Guid? connectionID, int? historyID, DateTime? date = null)
        {
            if (OfflineManager.IsOffline)
            {
                return;
            }

            this.DataSource.Client.DeleteHistory(connectionID, historyID, date);
        }

        /// <summary>
        /// Offline calls return before reaching the server, so a legacy delete made offline is lost
        /// rather than queued.
        /// </summary>
        private void InternalEntriesDeleteHistory(Guid? connectionID, int? historyID, DateTime? date = null)
        {
            if (OfflineManager.IsOffline)
            {
                return;
            }

            this.DataSource.Client.EntriesDeleteHistory(connectionID, historyID, date);
        }


        /// <summary>
        /// A null or empty RepositoryID leaves the entry's RepositoryID unchanged. Private
        /// connections are flagged and stamped with the logged-in user's ID from the parent's
        /// LoginInfo, so LoginInfo.User must be set whenever a private connection is logged.
        /// </summary>
        private void SetRepositoryID(LogConnectionInfo info, ConnectionLogEntity logEntry)
        {
            if (!string.IsNullOrEmpty(info.RepositoryID))
            {
                logEntry.RepositoryID = info.RepositoryID.ToGuid();
            }

            if (info.Connection.IsPrivate)
            {
                logEntry.IsPrivate = true;
                logEntry.PrivateUserID = this.DataSource.LoginInfo.User.ID;
            }
        }

    }
}
