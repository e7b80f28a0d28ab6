/*
 * Base log sub data source: every capability flag has a fixed default, query methods return empty
 * arrays, empty lists or null, and maintenance operations report false or do nothing. The public
 * Log methods share one path. Each returns early when the application is offline or its info is
 * null, then forwards to a protected InsertLog overload, passing a ConnectionLogMessage for
 * connection events. Every InsertLog overload is empty here, so a derived log store writes records
 * by overriding them. Static helpers derive group names, display names and security group values
 * for log records.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Most capability flags default to false; history cleanup, automatic and permission-based
    /// flag-as-closed, import of legacy delete methods and UseLegacyDeleteHistoryMethods default to
    /// true.
    /// </summary>
    public class LogSubDataSource : SubDataSource, ILogMessageManager
    {
        #region Properties

        public virtual bool IsAdministrationLogSupported => false;

        public virtual bool IsHistoryCleanUpSupported => true;

        public virtual bool IsCustomResurrectSupported => false;

        public virtual bool IsCustomRevertSupported => false;

        /// <summary>
        /// False by default, matching DeleteLogs and BackupLogs, which both return false in the
        /// base.
        /// </summary>
        public virtual bool IsDeleteLogSupported => false;

        public virtual bool IsFlagAsClosedAutomaticallySupported => true;

        public virtual bool IsFlagAsClosedPermissionSupported => true;

        public virtual bool IsGetOpenedConnectionsFromAllVaultsSupported => false;

        public virtual bool IsRemoteProfilerSupported => false;

        public virtual bool IsServerLogSupported => false;

        public virtual bool IsSessionRecordingSupported => false;

        public virtual bool IsSupported => false;

        public virtual bool IsTicketNumberSupported => false;

        public virtual bool IsVersionHistoryDeleteSupported => false;

        /// <summary>
        /// Version history is unsupported by default, consistent with GetHistory returning null.
        /// </summary>
        public virtual bool IsVersionHistorySupported => false;

        public virtual bool UseLegacyDeleteHistoryMethods => true;

        #endregion

        #region Methods

        /// <summary>
        /// Returns false in the base, as DeleteHistory, DeleteEntryHistoryLegacy and DeleteLogs do.
        /// </summary>
        public virtual bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
        {
            return false;
        }

        public virtual bool DeleteEntryHistoryLegacy(DateTime date)
        {
            return false;
        }

        public virtual bool DeleteHistory(DeleteHistoryFilter filter)
        {
            return false;
        }

        /// <summary>
        /// The three legacy overloads are no-ops here; the EntriesDeleteHistoryLegacy methods
        /// forward to them, so overriding these also changes the Entries variants.
        /// </summary>
        public virtual void DeleteHistoryLegacy()
        {

        }
        public virtual void DeleteHistoryLegacy(Guid connectionID)
        {

        }

        public virtual void DeleteHistoryLegacy(Guid connectionID, int historyID, Guid historyUuid)
        {

        }

        public virtual bool DeleteLogs(DeleteConnectionLogFilter filter)
        {
            return false;
        }

        /// <summary>
        /// Virtual dispatch means a derived override of DeleteHistoryLegacy runs here.
        /// </summary>
        public virtual void EntriesDeleteHistoryLegacy()
        {
            this.DeleteHistoryLegacy();
        }

        public virtual void EntriesDeleteHistoryLegacy(Guid connectionID)
        {
            this.DeleteHistoryLegacy(connectionID);
        }

        /// <summary>
        /// Returns an empty array, as GetLog does, while most other log and history getters return
        /// null in the base.
        /// </summary>
        public virtual ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            return new ConnectionLogEntity[0];
        }

        public virtual ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            // Null rather than empty in the base, so callers must check for null.
            return null;
        }

        /// <summary>
        /// The name lists return ArrayUtils.Empty rather than null.
        /// </summary>
        public virtual string[] GetGroupNames()
        {
            return ArrayUtils.Empty;
        }

        public virtual ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            // GetHistory, GetHistoryDeleted and GetConnectionFromHistory all return null when not
            // overridden.
            return null;
        }

        public virtual Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            return null;
        }

        public virtual ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            return null;
        }

        public virtual ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            return new ConnectionLogEntity[0];
        }

        public virtual LoginAttemptEntity[] GetLoginAttempt(LoginAttemptFilterEntity filter)
        {
            return null;
        }

        public virtual string[] GetMachineNames()
        {
            return ArrayUtils.Empty;
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            return null;
        }

        /// <summary>
        /// Both opened-connection getters return null by default, and
        /// IsGetOpenedConnectionsFromAllVaultsSupported is false.
        /// </summary>
        public virtual ConnectionLogEntity[] GetOpenedConnections()
        {
            return null;
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public virtual SortableBindingList<AttachmentItem> GetRecodings(Guid connectionLogID)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        /// <summary>
        /// No recording content in the base, so the bytes are null.
        /// </summary>
        public virtual byte[] GetRecordingDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        public virtual SessionRecordingEpisodeEntity[] GetRecordingEpisodes(SessionRecordingFilter filter)
        {
            return null;
        }

        public virtual string[] GetRemoteProfilerLogs()
        {
            return null;
        }

        public virtual LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            return null;
        }

        public virtual string[] GetUserNames()
        {
            return ArrayUtils.Empty;
        }

        /// <summary>
        /// Administration audits go to an InsertLog overload that takes no message type.
        /// </summary>
        public virtual void LogAdministrationAudit(LogAdministrationAuditInfo info)
        {
            // OfflineManager.IsOffline is read on each call, so events raised while offline are
            // dropped here rather than kept.
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        public virtual void LogConnectionAdded(LogConnectionAddedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // Connection events pass a fixed ConnectionLogMessage, so one InsertLog overload
            // taking LogConnectionInfo receives them all.
            this.InsertLog(info, ConnectionLogMessage.ConnectionAdded);
        }

        public virtual void LogConnectionCheckedIn(LogConnectionCheckedInInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionCheckedIn);
        }

        public virtual void LogConnectionCheckedOut(LogConnectionCheckedOutInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionCheckedOut);
        }

        /// <summary>
        /// Unlike the other Log methods, closing is neither checked nor forwarded here; it does
        /// nothing unless overridden.
        /// </summary>
        public virtual void LogConnectionClosed(LogConnectionClosedInfo log)
        {

        }

        public virtual void LogConnectionComment(LogConnectionCommentInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionComment);
        }

        public virtual void LogConnectionCopied(LogConnectionCopiedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionCopied);
        }

        public virtual void LogConnectionDeleted(LogConnectionDeletedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionDeleted);
        }

        /// <summary>
        /// The caller picks the message, so one method covers several kinds of edit.
        /// </summary>
        public virtual void LogConnectionEdited(LogConnectionEditedInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, connectionLogMessage);
        }

        public virtual void LogConnectionExported(LogConnectionExportedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionExported);
        }
        /// <summary>
        /// Not virtual, like LogConnectionOpened, LogCredentialsSentToPlugin,
        /// LogMacroScriptToolExecution and the VPN methods, so derived stores change these only
        /// through InsertLog.
        /// </summary>
        public void LogConnectionInformation(LogConnectionInformationInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionInformation);
        }

        /// <summary>
        /// Opened events use their own InsertLog overload instead of the message-based one.
        /// </summary>
        public void LogConnectionOpened(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        public virtual void LogConnectionPasswordChanged(LogConnectionPasswordChangedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionPasswordChanged);
        }

        public virtual void LogConnectionPasswordHistoryCleared(LogConnectionPasswordHistoryClearedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionPasswordHistoryCleared);
        }
        
        public virtual void LogConnectionShortcutAdded(LogConnectionShortcutAddedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionShortcutAdded);
        }
        public virtual void LogConnectionShortcutDeleted(LogConnectionShortcutDeletedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.ConnectionShortcutDeleted);
        }
              
        public void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.CredentialsSent);
        }

        /// <summary>
        /// LogMacroScriptToolExecutionInfo goes to its own InsertLog overload without a message
        /// type.
        /// </summary>
        public void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        public virtual void LogRemoteRecordingInterrupted(LogRemoteRecordingInterruptedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info, ConnectionLogMessage.RemoteRecordingInterrupted);
        }

        public virtual void LogToServer(LogServerInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        /// <summary>
        /// VPN close and open events each use their own InsertLog overload, without a connection
        /// message.
        /// </summary>
        public void LogVPNClosed(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        public void LogVPNOpened(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            this.InsertLog(info);
        }

        /// <summary>
        /// Returns 0 in the base, so no entries are counted as resurrected.
        /// </summary>
        public virtual int ResurrectEntries(ConnectionHistoryEntity[] connectionsEntities)
        {
            return 0;
        }

        /// <summary>
        /// RevertEntry and UpdateLog do nothing in the base, and SaveRecording reports false.
        /// </summary>
        public virtual void RevertEntry(ConnectionHistoryEntity connectionHistoryEntity)
        {

        }
        public virtual bool SaveRecording(SessionRecordingInfo item)
        {
            return false;
        }

        public virtual void UpdateLog(ConnectionLogEntity connectionLog)
        {

        }

        /// <summary>
        /// Uses the parent's GroupMain when FindParent finds one, otherwise the connection's own; a
        /// null connection gives an empty string.
        /// </summary>
        protected static string GetConnectionGroup(Connection connection)
        {
            if (connection == null)
                return string.Empty;
            var parentConnection = EngineCurrencyManager.DataSourceEngine.FindParent(connection,false);
            return parentConnection != null ? parentConnection.GroupMain : connection.GroupMain;
        }

        /// <summary>
        /// Prefixes the parent's expanded name: a parent named Servers and a child Web01 give
        /// Servers - Web01; without a parent only the child's expanded name is returned.
        /// </summary>
        protected static string GetConnectionName(Connection connection)
        {
            if (connection == null)
                return string.Empty;
            string name = connection.NameExpanded;
            Connection parentConnection = EngineCurrencyManager.DataSourceEngine.FindParent(connection, false); ;
            if (parentConnection != null)
                name = parentConnection.NameExpanded + " - " + name;
            return name;
        }

        /// <summary>
        /// Yields DBNull.Value for a null connection or an empty SecurityGroup, otherwise the
        /// Guid's string form.
        /// </summary>
        protected static object GetSecurityGroup(Connection connection)
        {
            if (connection == null)
                return DBNull.Value;

            object securityGroup = DBNull.Value;

            if (connection.SecurityGroup != Guid.Empty)
                securityGroup = connection.SecurityGroup.ToString();
            
            return securityGroup;
        }
        
        /// <summary>
        /// Same rule as GetSecurityGroup, but keeps the Guid value itself instead of its string.
        /// </summary>
        protected static object GetSecurityGroupAsDBGuid(Connection connection)
        {
            if (connection == null)
                return DBNull.Value;

            object securityGroup = DBNull.Value;

            if (connection.SecurityGroup != Guid.Empty)
                securityGroup = connection.SecurityGroup;

            return securityGroup;
        }

        /// <summary>
        /// Nullable form, where null takes the place of DBNull for a null connection or an empty
        /// Guid.
        /// </summary>
        protected static Guid? GetSecurityGroupAsGuid(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.SecurityGroup != Guid.Empty)
                return connection.SecurityGroup;

            return null;
        }

        /// <summary>
        /// The InsertLog overloads are empty hooks; the Log methods reach them only after the
        /// offline and null checks, so overrides get non-null info.
        /// </summary>
        protected virtual void InsertLog(LogMacroScriptToolExecutionInfo info)
        {

        }
        protected virtual void InsertLog(LogAdministrationAuditInfo info)
        {

        }
        /// <summary>
        /// Receives every connection event together with its message type; LogConnectionOpened does
        /// not come here.
        /// </summary>
        protected virtual void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {

        }
        
        protected virtual void InsertLog(LogVPNClosedInfo info)
        {

        }
        protected virtual void InsertLog(LogVPNOpenedInfo info)
        {

        }
        protected virtual void InsertLog(LogConnectionOpenedInfo info)
        {

        }

        protected virtual void InsertLog(LogServerInfo info)
        {

        }
        #endregion
    }
}
