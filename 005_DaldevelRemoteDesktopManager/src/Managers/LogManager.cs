/*
 * Writes timestamped lines to local log files or a local log store, records connection activity
 * and administration audits in the current data source, and routes unhandled UI and domain
 * exceptions. Connection events follow one path. A local file line is written through
 * WriteLocalLog, then the CanLogInDataSource and CanLogConnection gates are checked, then the
 * record goes to the data source log. OfflineManager takes the record when the application is
 * offline or when the data source call throws. Opened and closed events for jump sessions are sent
 * over a virtual channel instead, and the only state held here is the LogSilentRaised event plus
 * the handlers attached by the static constructor and Initialize.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Daldevel.Utils;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.SpiceworksManagement;
using HttpUtility = System.Web.HttpUtility;
using Entities = Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static, so every member works on shared application-wide services and nothing needs
    /// constructing. Initialize must still be called before AppDomain unhandled exceptions reach
    /// this class.
    /// </summary>
    public static class LogManager
    {
        #region Constant

        #endregion

        #region Properties
        /// <summary>
        /// True only when a current data source exists and its log reports support. The connection
        /// methods test this before touching ConnectionManager.DataSource.Log, so without a data
        /// source they still write their local file line and then stop.
        /// </summary>
        private static bool CanLogInDataSource => ConnectionManager.DataSource != null && ConnectionManager.DataSource.Log.IsSupported;

        #endregion

        #region Methods
        /// <summary>
        /// Copies the log rows that match the filter to backupPath. Returns false without calling
        /// the data source when it is null or the current user is not an administrator. Any
        /// exception from the backup is recorded through LogSilentError, which may show a prompt,
        /// and also becomes false, so callers see one failure signal either way.
        /// </summary>
        public static bool BackupConnectionLogs(BaseConnectionDataSource dataSource, DeleteConnectionLogFilter filter, string backupPath)
        {
            if (dataSource == null || !SecurityManager.IsAdministrator)
                return false;

            try
            {
                return dataSource.Log.BackupLogs(filter, backupPath);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the same administrator gate as BackupConnectionLogs, plus a check that the data
        /// source supports deletion. There is no try block here, so an exception thrown by
        /// DeleteLogs reaches the caller instead of becoming false.
        /// </summary>
        public static bool DeleteConnectionLogs(BaseConnectionDataSource dataSource, DeleteConnectionLogFilter filter)
        {
            if (dataSource == null || !dataSource.Log.IsDeleteLogSupported || !SecurityManager.IsAdministrator)
                return false;

            return dataSource.Log.DeleteLogs(filter);
        }

        /// <summary>
        /// Returns a log row's start time as text for the grid column chosen by dateKind: the
        /// stored local value, the stored UTC value converted to local time, or the raw UTC value.
        /// DateTime.ToString applies the original culture's DateTimeFormatInfo with its general
        /// pattern (short date plus long time). A null date, or a dateKind outside the three cases,
        /// yields an empty string.
        /// </summary>
        public static string FormatStartDateTime(Entities.ConnectionLogEntity connectionLog, ConnectionLogGridDateKind dateKind)
        {
            DateTimeFormatInfo dtformat = LocalizationService.OriginalCultureInfo.DateTimeFormat;


            DateTime? date = null;
            switch (dateKind)
            {
                case ConnectionLogGridDateKind.LocalDateTime:
                    date = connectionLog.StartDateTime;
                    break;
                case ConnectionLogGridDateKind.UtcConvertedDateTime:
                    date = connectionLog.StartDateTimeUTC.ConvertUtcToLocalTime();
                    break;
                case ConnectionLogGridDateKind.UtcDateTime:
                    date = connectionLog.StartDateTimeUTC;
                    break;
            }

            if (date.HasValue)
                return date.Value.ToString(dtformat);

            return string.Empty;
        }

        /// <summary>
        /// Mirrors FormatStartDateTime for the end time, reading EndDateTime or EndDateTimeUTC. It
        /// has the same three cases and the same empty-string result when no date is found.
        /// </summary>
        private static string FormatEndDateTime(Entities.ConnectionLogEntity connectionLog, ConnectionLogGridDateKind dateKind)
        {
            DateTimeFormatInfo dtformat = LocalizationManager.OriginalCultureInfo.DateTimeFormat;
            DateTime? date = null;
            switch (dateKind)
            {
                case ConnectionLogGridDateKind.LocalDateTime:
                    date = connectionLog.EndDateTime;
                    break;
                case ConnectionLogGridDateKind.UtcConvertedDateTime:
                    date = connectionLog.EndDateTimeUTC.ConvertUtcToLocalTime();
                    break;
                case ConnectionLogGridDateKind.UtcDateTime:
                    date = connectionLog.EndDateTimeUTC;
                    break;
            }

            if (date.HasValue)
                return date.Value.ToString(dtformat);

            return string.Empty;
        }

        /// <summary>
        /// Produces one grid cell's display text by reading the named property through reflection.
        /// A null value returns an empty string before the switch, so a missing end time never
        /// reaches FormatEndDateTime. Date columns are formatted per dateKind, ActiveTime and
        /// Duration use the row's prepared text, and any other column is made HTML-safe.
        /// </summary>
        public static string GetLogPropertyToString(Entities.ConnectionLogEntity row, string dataPropertyName, ConnectionLogGridDateKind dateKind)
        {
            var value = ReflectionUtils.GetPropertyValue(row, dataPropertyName);
            if (value == null)
                return string.Empty;

            switch (dataPropertyName)
            {
                case "StartDateTime":
                    return FormatStartDateTime(row, dateKind);

                case "EndDateTime":
                    return FormatEndDateTime(row, dateKind);

                case "ActiveTime":
                    return row.ActiveTimeText;

                case "Duration":
                    return row.DurationText;

                default:
                    // Each CRLF pair becomes one space and the result is HTML-encoded, so
                    // "a\r\nb<c" turns into "a b&lt;c". A lone "\n" is not replaced.
                    return HttpUtility.HtmlEncode(value.ToString().Replace("\r\n", " "));
            }
        }

        /// <summary>
        /// Records an audit that the activity log was cleared, appending the filter's date in
        /// brackets to the localized message. A null filter writes nothing. Like the other audit
        /// methods, this writes no local file line and has no offline fallback.
        /// </summary>
        public static void LogActivityLogCleared(DeleteConnectionLogFilter connectionLogFilter)
        {
            if (connectionLogFilter == null)
                return;

            string details = $"{BusinessResources.ConnectionLogMessage_ActivityLogCleared} [{FormatManager.FormatDate(connectionLogFilter.Date, false)}]";

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.ActivityLogCleared, string.Empty, details);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// The four attachment methods differ only in the message kind they pass to
        /// LogAttachmentMessage, which also handles a null connection.
        /// </summary>
        public static void LogAttachmentAdded(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentAdded, connection, attachmentName);
        }

        public static void LogAttachmentDeleted(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentDeleted, connection, attachmentName);
        }

        public static void LogAttachmentDocumentUpdated(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentDocumentUpdated, connection, attachmentName);
        }

        public static void LogAttachmentEdited(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentEdited, connection, attachmentName);
        }

        /// <summary>
        /// The local connection-log line is written before any data-source gate. A file record
        /// therefore exists even when data-source logging is off or CanLogConnection excludes the
        /// entry.
        /// </summary>
        public static void LogConnectionAdded(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_AddConnection, connection, GetTypeName(connection)));
            // Creating a Root-type connection also sends the current stack trace to the debug log.
            // Because LogDebug defaults to User level, this appears only when that debug level is
            // enabled.
            if (connection.ConnectionType == ConnectionType.Root)
            {
                LogDebug("Creating Root" + Environment.NewLine + Environment.StackTrace);
            }

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            // Unlike opened, closed and information events, this call has no offline branch or
            // catch, so an exception from the data source reaches the caller.
            ConnectionManager.DataSource.Log.LogConnectionAdded(new LogConnectionAddedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionCheckedIn(Connection connection)
        {
            if (connection == null)
                return;
            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_Checkin, connection, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionCheckedIn(new LogConnectionCheckedInInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// Records a check-out with the user's comment as the prompt text. expirationDate is
        /// treated as UTC: it is stored as EndDateTimeUtc and its ToLocalTime result as
        /// EndDateTime. A null expiration leaves both end fields unset.
        /// </summary>
        public static void LogConnectionCheckedOut(Connection connection, string comment, DateTime? expirationDate)
        {
            if (connection == null)
                return;
            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_Checkout, connection, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogConnectionCheckedOutInfo checkoutLogInfo = new LogConnectionCheckedOutInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID);

            checkoutLogInfo.Prompt = comment;

            if (expirationDate != null)
            {
                checkoutLogInfo.EndDateTimeUtc = expirationDate;
                checkoutLogInfo.EndDateTime = expirationDate.Value.ToLocalTime();
            }

            ConnectionManager.DataSource.Log.LogConnectionCheckedOut(checkoutLogInfo);
        }

        /// <summary>
        /// Expects a non-null info object, since its Connection is read first. The Connection
        /// itself may be null, for instance for a deleted entry; then no local line is written, the
        /// jump check is skipped and CanLogConnection lets the record through. When the connection
        /// is present, the "disconnected" line is always written.
        /// </summary>
        public static void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo, bool forceLog = false)
        {
            Connection connection = logConnectionClosedInfo.Connection;

            if (connection != null)
            {
                WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_Disconnected, connection.NameExpanded, GetTypeName(connection)));
            
                // For a session that runs through a jump, the close record is sent over the
                // virtual channel and nothing is written to a data source here. Passing forceLog
                // true skips this branch so the record takes the normal data-source path.
                if (!forceLog && connection.JumpCommand.IsJump && ApplicationService.Descriptor.JumpSupported)
                {
                    // The message carries the log info converted for the channel, the jump ID as a
                    // GUID, the jump's recorded UTC time and the current UTC time.
                    JumpMessage message = new JumpMessage
                    {
                        Type = JumpMessageType.Log,
                        LogInfo = logConnectionClosedInfo.ToJumpMessageLogInformation(),
                        JumpID = connection.JumpCommand.ID.ToGuid(),
                        LocalDateTimeUtc = connection.JumpCommand.LocalDateTimeUtc,
                        ServerUtcDateTime = DateTime.UtcNow
                    };

                    VirtualChannelManager.SendMessage("RDMLog", message);
                    return;
                }
            }

            // Reached when no jump redirect applies, and also when the info has no connection,
            // since CanLogConnection returns true for null.
            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            // The target data source is looked up from the GUID string stored in the info, so the
            // close goes to whichever data source the info names rather than to
            // ConnectionManager.DataSource. A malformed ID makes new Guid throw FormatException,
            // and this line sits outside the try.
            BaseConnectionDataSource dataSource = DataSourceService.FindDataSource(new Guid(logConnectionClosedInfo.DataSourceID));
            if (dataSource == null)
                return;

            try
            {
                // In offline mode the record is handed to OfflineManager. If the data-source call
                // throws, the catch hands the same info to OfflineManager, so a failed write does
                // not surface to the caller.
                if (OfflineManager.IsOffline)
                    OfflineManager.LogConnectionClosed(logConnectionClosedInfo);
                else
                    dataSource.Log.LogConnectionClosed(logConnectionClosedInfo);
            }
            catch
            {
                OfflineManager.LogConnectionClosed(logConnectionClosedInfo);
            }
        }

        /// <summary>
        /// Fetches the open-session rows for connectionLogID and closes the first one. When none
        /// exists, FirstOrDefault gives null and the overload below returns without writing.
        /// </summary>
        public static void LogConnectionClosedManual(Guid connectionLogID)
        {
            LogManager.LogConnectionClosedManual(ConnectionManager.DataSource.Log.GetOpenedConnectionInfo(connectionLogID).FirstOrDefault());
        }

        /// <summary>
        /// Closes a session row manually. A null row, or a row with no ConnectionID, writes
        /// nothing. If the data source engine cannot find the connection, the info carries a null
        /// repository and connection; because CanLogConnection accepts null, the close is still
        /// written.
        /// </summary>
        public static void LogConnectionClosedManual(Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog?.ConnectionID == null)
                return;

            string connectionID = connectionLog.ConnectionID.ToString();
            Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);

            LogConnectionClosedInfo logConnectionClosedInfo;
            if (connection == null) // The connection was deleted
                logConnectionClosedInfo = new LogConnectionClosedInfo(connectionLog.ID.ToString(), ConnectionManager.DataSource.ID.ToString(), null, null, null);
            else
                logConnectionClosedInfo = new LogConnectionClosedInfo(connectionLog.ID.ToString(), ConnectionManager.DataSource.ID.ToString(), connection.RepositoryID, connection, null);

            // Set before LogConnectionClosed so the stored record is marked manual. forceLog stays
            // false, so a found connection that runs through a jump is sent over the virtual
            // channel like a normal close.
            logConnectionClosedInfo.CloseMode = LogConnectionClosedMode.Manual;

            LogManager.LogConnectionClosed(logConnectionClosedInfo);
        }

        public static void LogConnectionCopied(Connection connection)
        {
            if (connection == null)
                return;

            // The copy, export and shortcut-added lines print the connection through its ToString
            // rather than NameExpanded. These lines and the shortcut-deleted line also add the
            // main group in square brackets after the type name.
            WriteLocalLog(string.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ConnectionCopied, connection, GetTypeName(connection), connection.GroupMain));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionCopied(new LogConnectionCopiedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionDeleted(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_DeleteConnection, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionDeleted(new LogConnectionDeletedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionEdited(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_EditConnection, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            // Edits, permission changes, property views, document updates and attachment changes
            // all go through LogConnectionEdited. The second argument tells the data source which
            // message kind to store.
            ConnectionManager.DataSource.Log.LogConnectionEdited(new LogConnectionEditedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID),
                ConnectionLogMessage.EditConnection);
        }

        public static void LogConnectionExported(Connection connection, LogConnectionExportedFormat format)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ExportedConnection, connection, GetTypeName(connection), connection.GroupMain));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionExported(new LogConnectionExportedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, format));
        }

        /// <summary>
        /// Writes an audit entry with no item name and a fixed localized detail text. There are no
        /// null checks, so a data source must be loaded.
        /// </summary>
        public static void LogConnectionHistoryVersionReset()
        {
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.ConnectionHistoryVersionCleared, BusinessResources.ConnectionLogMessage_ConnectionHistoryVersionReset);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Writes a free-text note for a connection. handleException travels on the info object for
        /// the data source to use; any exception that still escapes is caught here and the note
        /// goes to OfflineManager. The offline calls pass the connection, data-source ID and
        /// message separately, so handleException is not forwarded there.
        /// </summary>
        public static void LogConnectionInformation(Connection connection, string message, bool handleException = true)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}': {2}", BusinessResources.ConnectionLogMessage_Info, connection.NameExpanded, message));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogConnectionInformation(connection, ConnectionManager.DataSourceID, message);
                    return;
                }

                ConnectionManager.DataSource.Log.LogConnectionInformation(new LogConnectionInformationInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, message)
                {
                    HandleException = handleException
                });
            }
            catch
            {
                OfflineManager.LogConnectionInformation(connection, ConnectionManager.DataSourceID, message);
            }
        }

        /// <summary>
        /// Follows the same structure as LogConnectionClosed: a local "connecting" line, jump
        /// redirection unless forceLog, then the data-source gates and the offline fallback. The
        /// difference is that it always writes to ConnectionManager.DataSource instead of a data
        /// source looked up from the info.
        /// </summary>
        public static void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo, bool forceLog = false)
        {
            Connection connection = logConnectionOpenedInfo.Connection;
            if (connection != null)
            {
                WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_Connecting, connection.NameExpanded, GetTypeName(connection)));
                
                if (!forceLog && connection.JumpCommand.IsJump && ApplicationService.Descriptor.JumpSupported)
                {
                    // Same message shape as the close case; only the log info comes from the
                    // opened record.
                    JumpMessage message = new JumpMessage
                    {
                        Type = JumpMessageType.Log,
                        LogInfo = logConnectionOpenedInfo.ToJumpMessageLogInformation(),
                        JumpID = connection.JumpCommand.ID.ToGuid(),
                        LocalDateTimeUtc = connection.JumpCommand.LocalDateTimeUtc,
                        ServerUtcDateTime = DateTime.UtcNow
                    };

                    VirtualChannelManager.SendMessage("RDMLog", message);
                    return;
                }
            }

            // Also reached when the info's Connection is null, because CanLogConnection returns
            // true for null. No local line is written in that case.
            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            try
            {
                if (OfflineManager.IsOffline)
                    OfflineManager.LogConnectionOpened(logConnectionOpenedInfo);
                else
                    ConnectionManager.DataSource.Log.LogConnectionOpened(logConnectionOpenedInfo);
            }
            catch
            {
                OfflineManager.LogConnectionOpened(logConnectionOpenedInfo);
            }
        }

        public static void LogConnectionPasswordChanged(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PasswordChanged, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionPasswordChanged(new LogConnectionPasswordChangedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionPasswordHistoryCleared(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PasswordHistoryCleared, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionPasswordHistoryCleared(new LogConnectionPasswordHistoryClearedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionPermissionsChanged(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PermissionChanged, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionEdited(new LogConnectionPermissionsChangedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID),
                ConnectionLogMessage.PermissionUpdated);
        }

        public static void LogConnectionPropertiesViewed(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_ConnectionViewed, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionEdited(new LogConnectionPropertiesViewedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID),
                ConnectionLogMessage.ViewConfiguration);
        }

        public static void LogConnectionShortcutAdded(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ShortcutAdded, connection, GetTypeName(connection), connection.GroupMain));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionShortcutAdded(new LogConnectionShortcutAddedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionShortcutDeleted(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ShortcutDeleted, connection.NameExpanded, GetTypeName(connection), connection.GroupMain));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionShortcutDeleted(new LogConnectionShortcutDeletedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// Records that an entry was viewed, using a LogConnectionOpenedInfo with a new GUID,
        /// SupportClose false and the given message kind. The prompt comment and ticket number come
        /// from prompt, or are empty strings when prompt is null.
        /// </summary>
        public static void LogConnectionViewed(Connection connection, string message, OpenSessionComment prompt, ConnectionLogMessage connectionLogMessage)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", LocalizationManager.GetEnumText(connectionLogMessage), connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            string repositoryID = connection.RepositoryID;
            string promptComment = prompt != null ? prompt.Comment : string.Empty;
            string ticketNumber = prompt != null ? prompt.TicketNumber : string.Empty;
            var info = new LogConnectionOpenedInfo(connection, ConnectionManager.DataSourceID, repositoryID, message, string.Empty, Guid.NewGuid())
            {
                SupportClose = false,
                ConnectionLogMessage = connectionLogMessage,
                Prompt = promptComment,
                TicketNumber = ticketNumber
            };

            try
            {
                // In offline mode the method returns here, so the credential-entry record below is
                // written only when online. It is also written after a data-source failure has
                // fallen into the catch, because the catch does not return.
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogConnectionOpened(info);
                    return;
                }

                ConnectionManager.DataSource.Log.LogConnectionOpened(info);
            }
            catch
            {
                OfflineManager.LogConnectionOpened(info);
            }

            // Picks the credential entry behind this connection, and each later step overwrites
            // the earlier choice when its branch is taken. Precedence is therefore: private-vault
            // search string, then data-entry send-key credentials, then CredentialConnectionID. A
            // data entry that has both send-key kinds uses SendKeyCredential.
            Connection credentialConnection = null;
            if (!string.IsNullOrEmpty(connection.CredentialConnectionID))
            {
                credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.CredentialConnectionID);
            }

            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.SendKeyCredential))
                    credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.DataEntry.CredentialConnectionID);
                else if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.SendKeyCredentialElevate))
                    credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.DataEntry.SendKeyCredentialConnectionID);
            }

            if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString))
            {
                // A non-empty search string always replaces the earlier choice, even when the
                // search finds nothing. GetConnectionID is reached through ?., so a null result
                // passes null to FindConnection.
                PrivateSearchStringResult privateSearchStringResult = PrivateConnectionService.FindConnectionIDByName(connection.CredentialPrivateVaultSearchString, ConnectionType.PasswordVault);
                credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(privateSearchStringResult?.GetConnectionID());
            }

            // A second record is written against the credential entry only when the viewed entry
            // is not itself a password vault and the credential entry asks for an open comment. It
            // reuses the first record's message, user name, prompt and ticket, and keeps the
            // viewed entry's repositoryID. It gets its own GUID and does not carry the first
            // record's SupportClose and ConnectionLogMessage settings.
            if (connection.ConnectionType != ConnectionType.PasswordVault && credentialConnection != null && credentialConnection.Events.OpenCommentPrompt)
            {
                var info2 = new LogConnectionOpenedInfo(credentialConnection, ConnectionManager.DataSourceID, repositoryID, info.Message, info.ConnectionUserName, Guid.NewGuid())
                {
                    Prompt = promptComment,
                    TicketNumber = ticketNumber,
                };

                try
                {
                    if (OfflineManager.IsOffline)
                        OfflineManager.LogConnectionOpened(info2);
                    else
                        ConnectionManager.DataSource.Log.LogConnectionOpened(info2);
                }
                catch
                {
                    OfflineManager.LogConnectionOpened(info2);
                }
            }
        }

        /// <summary>
        /// Records that credentials were handed to a plugin. The same text also goes to the debug
        /// log when the Macro debug level is on. Data-source writing follows the usual
        /// offline-then-catch fallback.
        /// </summary>
        public static void LogCredentialsSentToPlugin(Connection connection, bool handleException = true)
        {
            if (connection == null)
                return;

            string logMessage = string.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_CredentialsSentToPlugin, connection.NameExpanded, GetTypeName(connection));
            WriteLocalLog(logMessage);

            if (OptionManager.Options.IsDebugLevel(DebugLevel.Macro))
                LogDebug(logMessage, DebugLevel.Macro);

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogCredentialsSentToPluginInfo logInfo = new LogCredentialsSentToPluginInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID)
            {
                HandleException = handleException
            };

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogCredentialsSentToPlugin(logInfo);
                    return;
                }

                ConnectionManager.DataSource.Log.LogCredentialsSentToPlugin(logInfo);
            }
            catch
            {
                OfflineManager.LogCredentialsSentToPlugin(logInfo);
            }
        }

        /// <summary>
        /// Writes a debug line when the given level is enabled or force is true, and mirrors it to
        /// the profile viewer's debug pane if the viewer is visible. The profiler pane is fed
        /// separately and ignores the enabled check. While the viewer is visible, Profiler-level
        /// text appears there only at Details profiler level, and DetailsProfiling text always
        /// appears.
        /// </summary>
        public static void LogDebug(string text, DebugLevel level = DebugLevel.User, bool force = false)
        {
            if (OptionManager.Options.IsDebugLevel(level) || force)
            {
                // The line reads "[date time]DEBUG text" plus CRLF and goes to the debug log file,
                // not the main log.
                string line = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)}]DEBUG {text}\r\n";
                WriteToFile(FileService.LogDebugFileName, line);

                if (ProfileService.Viewer != null && ProfileService.Viewer.Visible)
                    ProfileService.Viewer.LogDebug(text);
            }
            if (ProfileService.Viewer == null || !ProfileService.Viewer.Visible)
                return;
            if (level == DebugLevel.Profiler && ProfileService.IsProfilerLevel(ProfilerLevel.Details))
                ProfileService.Viewer.LogProfiler(text);
            else if (level == DebugLevel.DetailsProfiling)
                ProfileService.Viewer.LogProfiler(text);
        }

        /// <summary>
        /// Reports an exception through the silent-error path only when User debug level is on or
        /// profiling is enabled. It returns that path's result, which is true only when handleError
        /// is set and ErrorManager handled the exception. Otherwise nothing is logged, the
        /// exception text is printed to the console on a development computer, and the result is
        /// false.
        /// </summary>
        public static bool LogDebug(Exception exception, bool handleError = false, bool showPrompt = true)
        {
            if (OptionService.Options.IsDebugLevel(DebugLevel.User) || ProfileService.IsEnabled)
                return LogManager.LogSilentError(exception, handleError, showPrompt);

            if (SystemService.IsDevelopmentComputer)
                Console.WriteLine(exception.ToString());

            return false;
        }

        /// <summary>
        /// Equivalent to LogDebug(e, false, false): no ErrorManager handling and no prompt, so the
        /// result is always false.
        /// </summary>
        public static bool LogDebugErrorWithoutErrorHandling(Exception e)
        {
            return LogDebug(e, false, false);
        }

        /// <summary>
        /// Audits a purge of deleted entries up to date, writing to the given data source. A null
        /// data source writes nothing.
        /// </summary>
        public static void LogDeletedEntryCleared(BaseConnectionDataSource dataSource, DateTime date)
        {
            if (dataSource == null)
                return;

            string details = $"{BusinessResources.ConnectionLogMessage_DeletedEntryCleared} [{FormatManager.FormatDate(date, false)}]";
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.DeletedEntryCleared, string.Empty, details);
            dataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogDocumentUpdated(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_DocumentUpdated, connection.NameExpanded, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionEdited(new LogConnectionDocumentUpdatedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID),
                ConnectionLogMessage.DocumentUpdated);
        }

        public static void LogEntryHistoryCleared(BaseConnectionDataSource dataSource, DateTime date)
        {
            if (dataSource == null)
                return;

            string details = $"{BusinessResources.ConnectionLogMessage_EntryHistoryCleared} [{FormatManager.FormatDate(date, false)}]";
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.EntryHistoryCleared, string.Empty, details);
            dataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Logs an exception as an error line, then lets ErrorManager decide and returns its
        /// result. A null exception returns true at once, which HandleException and
        /// OnThreadException read as handled and stop. An exception that ErrorManager.IsException
        /// matches as UserCancelConnectionException skips logging and goes straight to HandleError.
        /// </summary>
        public static bool LogError(Exception e)
        {
            if (e == null)
                return true;

            if (ErrorManager.IsException<UserCancelConnectionException>(e))
                return ErrorManager.HandleError(e);

            StringBuilder error = new StringBuilder(e.ToString());
            error.AppendLine();

            // For SQL Server errors, each SqlError adds a block after the exception text. The
            // block has a banner of 8 spaces, 30 asterisks, "   SqlError   " and 30 more
            // asterisks, then an indented Message line, then a Procedure line only when the
            // procedure name is not empty. Two SqlErrors give two such blocks in collection order.
            if (e is SqlException exception)
            {
                string padding = new string(' ', 8);
                string asterisk = new string('*', 30);
                foreach (SqlError err in exception.Errors)
                {
                    error.AppendFormat("{0}{1}   SqlError   {1}", padding, asterisk);
                    error.AppendLine();
                    error.AppendFormat("{0}Message:{1}", padding, err.Message);
                    error.AppendLine();
                    if (!string.IsNullOrEmpty(err.Procedure))
                    {
                        error.AppendFormat("{0}Procedure:{1}", padding, err.Procedure);
                        error.AppendLine();
                    }
                }
            }

            string errorMessage = error.ToString();
            // DisableStackTrace replaces the whole built text, SQL blocks included, with just
            // e.Message.
            if (OptionManager.Options.DisableStackTrace)
                errorMessage = e.Message;

            LogError(errorMessage);

            return ErrorManager.HandleError(e);
        }

        /// <summary>
        /// Appends an error line to the main log file, the local log store, or both, depending on
        /// LocalLogRecord; any other setting writes nothing. The line reads "[date time -
        /// version]ERROR text", with a space and RunningArchitectureBit added after the version
        /// only on 64-bit runs. Failures are swallowed and shown in a message box only on a
        /// development computer.
        /// </summary>
        public static void LogError(string error)
        {
            if (string.IsNullOrEmpty(error))
                return;

            string architecture = string.Empty;
            if (ApplicationService.Is64Bit)
                architecture = " " + SystemService.RunningArchitectureBit;

            string line = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)} - {ApplicationService.Version}{architecture}]ERROR {error}\r\n";
            try
            {
                if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.File || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
                {
                    WriteToFile(FileService.LogFileName, line);
                }

                if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.Database || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
                {
                    LocalLogManager.InsertLog(LocalLogType.Normal, error);
                }
            }
            catch (Exception ex)
            {
                if (SystemService.IsDevelopmentComputer)
                    UIService.ShowErrorMessage(ex.ToString(), false);
            }
        }

        /// <summary>
        /// Audits a full export and names the repository. The details end with the format, followed
        /// by the master-key and credentials labels when set, each after "; ". For example, with
        /// credentials included and no master key the details end with "[&lt;format&gt;;
        /// &lt;credentials label&gt;]".
        /// </summary>
        public static void LogExportAll(bool includeCredentials, bool masterKeyPotected, LogConnectionExportedFormat format)
        {
            string masterPw = masterKeyPotected ? "; " + UIResources.lblMasterKey : string.Empty;
            string cred = includeCredentials ? "; " + UIResources.lblCredentials : string.Empty;
            string details = $"{BusinessResources.ConnectionLogMessage_ExportedAllConnections} [{format}{masterPw}{cred}]";

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.ExportAll, RepositoryManager.RepositoryName, details);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogExportedDocuments()
        {
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.ExportedDocuments, string.Empty, BusinessResources.ConnectionLogMessage_ExportedDocuments);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// The group, role, user, repository, license and vault audits share one shape: return on
        /// null, then one LogAdministrationAudit call naming the affected item. None of them writes
        /// a local file line or has an offline fallback.
        /// </summary>
        public static void LogGroupAdded(Entities.GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.GroupAdded, groupInfo.Name);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogGroupDeleted(Entities.GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.GroupDeleted, groupInfo.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogGroupEdited(Entities.GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.GroupEdited, groupInfo.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// string.Format runs before the empty check. A null message throws ArgumentNullException
        /// here, and a format item without a matching argument throws FormatException.
        /// </summary>
        public static void LogInfo(string message, params object[] args)
        {
            LogInfo(string.Format(message, args));
        }

        /// <summary>
        /// Uses the same routing as LogError(string), with an INFO tag and no version. There is no
        /// try block, so an exception from the local log store reaches the caller; file write
        /// failures are already swallowed by WriteToFile.
        /// </summary>
        public static void LogInfo(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            string line = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)}]INFO {message}\r\n";

            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.File || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
            {
                WriteToFile(FileService.LogFileName, line);
            }

            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.Database || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
            {
                LocalLogManager.InsertLog(LocalLogType.Info, message);
            }
        }

        /// <summary>
        /// new Win32Exception() reads the calling thread's last Win32 error code, so this must run
        /// right after the failing native call, before another call resets that code. The level
        /// check comes first so the exception object is built only when the line will be written.
        /// </summary>
        public static void LogLastWin32Exception(DebugLevel level = DebugLevel.User)
        {
            if (OptionManager.Options.IsDebugLevel(level))
                LogManager.LogDebug(new Win32Exception().Message, level);
        }

        public static void LogLicenseAdded(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.LicenseAdded);
        }

        public static void LogLicenseDeleted(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.LicenseDeleted);
        }

        public static void LogLicenseEdited(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.LicenseEdited);
        }

        /// <summary>
        /// Logs that a macro or script tool entry ran against connection; if either connection is
        /// null, nothing is written. The message template depends on viaAgent and is filled with
        /// the tool entry's name. The local line adds " on " and the target's formatted name, while
        /// the data-source record stores the message without that suffix and with a null comment.
        /// </summary>
        public static void LogMacroScriptToolExecution(Connection connection, Connection scriptConnection, bool viaAgent = false)
        {
            if (connection == null)
                return;

            if (scriptConnection == null)
                return;

            string executionMessage = string.Format(viaAgent ? BusinessResources.LogMessage_MacroScriptToolXExecutedViaRDMAgent : BusinessResources.LogMessage_MacroScriptToolXExecuted, scriptConnection.NameExpanded);
            WriteLocalLog($"{executionMessage} on {connection.NameFormatted}");

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogMacroScriptToolExecution(new LogMacroScriptToolExecutionInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, executionMessage, null));
        }

        /// <summary>
        /// Shared writer for macro and script records. A null info writes nothing; otherwise
        /// offline mode, or a thrown data-source call, sends the info to OfflineManager.
        /// </summary>
        public static void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo)
        {
            if (logMacroScriptToolExecutionInfo == null)
                return;

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
                    return;
                }

                ConnectionManager.DataSource.Log.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
            }
            catch
            {
                OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
            }
        }

        /// <summary>
        /// Variant that takes the message and comment directly. It builds the same info type and
        /// repeats the offline-then-catch pattern itself instead of calling the writer above.
        /// </summary>
        public static void LogMacroScriptToolExecution(Connection connection, string message, string comment)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} '{1}' : {2}", BusinessResources.ConnectionLogMessage_MacroScriptTool, connection.NameFormatted, message));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogMacroScriptToolExecutionInfo info = new LogMacroScriptToolExecutionInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, message, comment);

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogMacroScriptToolExecution(info);
                    return;
                }

                ConnectionManager.DataSource.Log.LogMacroScriptToolExecution(info);
            }
            catch
            {
                OfflineManager.LogMacroScriptToolExecution(info);
            }
        }

        /// <summary>
        /// Records a timed-out check for a connection as an information note with the fixed
        /// localized text, and also sends it to the debug log at Macro level. HandleException is
        /// set true on the data-source info; the offline path passes only the text.
        /// </summary>
        public static void LogPwnedCheckFailed(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            string message = $"{BusinessResources.LogMessage_PwnedPasswordCheckTimedOut} - '{connection.NameExpanded}' ({GetTypeName(connection)})";
            WriteLocalLog(message);

            if (OptionManager.Options.IsDebugLevel(DebugLevel.Macro))
            {
                LogDebug(message, DebugLevel.Macro);
            }

            if (!CanLogInDataSource || !CanLogConnection(connection))
            {
                return;
            }

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogConnectionInformation(connection, ConnectionManager.DataSourceID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut);
                    return;
                }

                ConnectionManager.DataSource.Log.LogConnectionInformation(new LogConnectionInformationInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut)
                {
                    HandleException = true
                });
            }
            catch
            {
                OfflineManager.LogConnectionInformation(connection, ConnectionManager.DataSourceID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut);
            }
        }

        /// <summary>
        /// After the usual local line and gates, recording-interrupted entries go straight to the
        /// data source with no offline branch.
        /// </summary>
        public static void LogRemoteRecordingInterrupted(Connection connection)
        {
            if (connection == null)
                return;

            WriteLocalLog(string.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_RecordingInterrupted, connection, GetTypeName(connection)));

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            var info = new LogRemoteRecordingInterruptedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID);
            ConnectionManager.DataSource.Log.LogRemoteRecordingInterrupted(info);
        }

        /// <summary>
        /// There is no null check on descriptor. The report name fills the first argument of the
        /// localized template.
        /// </summary>
        public static void LogReportOpened(ReportDescriptor descriptor)
        {
            string details = string.Format(BusinessResources.LogMessage_ReportOpenedX, descriptor.Name);
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.ReportOpened, string.Empty, details);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogRepositoryAdded(Entities.RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.RepositoryAdded);
        }

        public static void LogRepositoryDeleted(Entities.RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.RepositoryDeleted);
        }

        public static void LogRepositoryEdited(Entities.RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.RepositoryEdited);
        }

        public static void LogRoleAdded(Entities.RoleEntity role)
        {
            if (role == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.RoleAdded, role.UserSecurity.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogRoleDeleted(Entities.RoleEntity role)
        {
            if (role == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.RoleDeleted, role.UserSecurity.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogRoleEdited(Entities.RoleEntity role)
        {
            if (role == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.RoleEdited, role.UserSecurity.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Public entry for silent errors that lets ErrorManager handle the exception first.
        /// Returns true only when ErrorManager handled it, in which case nothing is written.
        /// </summary>
        public static bool LogSilentError(Exception e, bool showPrompt = true)
        {
            return LogSilentError(e, true, showPrompt);
        }

        /// <summary>
        /// Writes an "ERROR SILENT" line to the file, the local log store, or both, per
        /// LocalLogRecord. The message reaches ProfileService.LogDebug before the empty check, so
        /// the profiler sees even an empty message.
        /// </summary>
        public static void LogSilentError(string message, bool showPrompt = true)
        {
            ProfileService.LogDebug("Silent: " + message);

            if (string.IsNullOrEmpty(message))
                return;

            string log = string.Format("[{0} {1}]ERROR SILENT {2}\r\n", FormatManager.FormatDate(DateTime.Now, false), FormatManager.FormatTime(DateTime.Now, true), message);

            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.File || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
            {
                WriteToFile(FileService.LogFileName, log);
            }

            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.Database || OptionManager.Options.LocalLogRecord == LocalLogRecordType.Both)
            {
                LocalLogManager.InsertLog(LocalLogType.Silent, message);
            }

            // With profiling on and Developer level off, the prompt is never shown. Otherwise it
            // appears only when showPrompt is true and either Developer level is on or the machine
            // is a development computer. Example: profiling off, Developer off, development
            // computer, showPrompt true shows the prompt.
            if (ProfileService.IsEnabled && OptionService.Options.IsDebugLevel(DebugLevel.Developer) == false)
                return;

            if ((OptionService.Options.IsDebugLevel(DebugLevel.Developer) || SystemService.IsDevelopmentComputer) && showPrompt)
                LogManager.ShowSilentErrorMessage(MsgResources.LogErrorSilent + message);
        }

        /// <summary>
        /// ErrorManager gets the first chance when handleError is true, and a handled exception is
        /// neither raised through LogSilentRaised nor written. An unhandled exception raises the
        /// event with the original exception before its text is logged; under DisableStackTrace
        /// only e.Message is logged. The result is false unless the exception was handled.
        /// </summary>
        private static bool LogSilentError(Exception e, bool handleError, bool showPrompt)
        {
            if (e == null)
                return false;

            if (handleError && ErrorManager.HandleError(e))
                return true;

            string errorMessage = e.ToString();
            if (OptionManager.Options.DisableStackTrace)
                errorMessage = e.Message;

            OnLogSilentRaised(e);

            LogSilentError(errorMessage, showPrompt);
            return false;
        }

        public static bool LogSilentErrorWithoutErrorHandling(Exception e)
        {
            // Calls the private overload with handleError false and showPrompt false.
            return LogSilentError(e, false, false);
        }

        /// <summary>
        /// The temporary-access audits return early when data-source logging is unavailable, and
        /// build a pipe-separated detail text. For an approval the text is: message | entry: name |
        /// action: localized action | authorized duration: display | authorization message.
        /// </summary>
        public static void LogTemporaryAccessRequestApproved(Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            string details = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestApproved + " | "
                + UIResources.lblEntry + ": " + request.ConnectionName + " | "
                + UIResources.lblAction + ": " + LocalizationManager.GetEnumText(request.RequestedAction) + " | "
                + UIResources.lblAuthorizedDuration + ": " + request.AuthorizedDurationDisplay + " | "
                + request.AuthorizationMessage;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.TemporaryAccessRequestApproved, string.Empty, details);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// A cancelled request shows the requested duration and stops there, with no message part.
        /// </summary>
        public static void LogTemporaryAccessRequestCancelled(Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            string details = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestCancelled + " | "
                + UIResources.lblEntry + ": " + request.ConnectionName + " | "
                + UIResources.lblAction + ": " + LocalizationManager.GetEnumText(request.RequestedAction) + " | "
                + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.TemporaryAccessRequestCancelled, string.Empty, details);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// A denied request shows the requested duration and then the authorization message.
        /// </summary>
        public static void LogTemporaryAccessRequestDenied(Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            string details = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestDenied + " | "
                + UIResources.lblEntry + ": " + request.ConnectionName + " | "
                + UIResources.lblAction + ": " + LocalizationManager.GetEnumText(request.RequestedAction) + " | "
                + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay + " | "
                + request.AuthorizationMessage;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.TemporaryAccessRequestDenied, string.Empty, details);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// A sent request shows the requested duration and then the requester's message.
        /// </summary>
        public static void LogTemporaryAccessRequestSent(Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            string details = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestSent + " | "
                + UIResources.lblEntry + ": " + request.ConnectionName + " | "
                + UIResources.lblAction + ": " + LocalizationManager.GetEnumText(request.RequestedAction) + " | "
                + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay + " | "
                + request.RequestMessage;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.TemporaryAccessRequestSent, string.Empty, details);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Builds one message from the script type and the target name. logInfo is inserted in
        /// brackets only when non-empty, giving "&lt;text&gt; [&lt;logInfo&gt;] - &lt;type&gt;
        /// &lt;name&gt;" or "&lt;text&gt; - &lt;type&gt; &lt;name&gt;". When data-source logging is
        /// allowed for the connection, the same message also goes to the application log through
        /// LogInfo; nothing is sent to the data source.
        /// </summary>
        public static void LogTerminalScriptExecution(Connection connection, TerminalScriptType terminalScriptType, string logInfo)
        {
            if (connection == null)
                return;

            string logMessage;
            if (!string.IsNullOrEmpty(logInfo))
                logMessage = string.Format("{0} [{1}] - {2} {3}", BusinessResources.ConnectionLogMessage_TerminalScriptExecuted, logInfo, terminalScriptType, connection.NameFormatted);
            else
                logMessage = string.Format("{0} - {1} {2}", BusinessResources.ConnectionLogMessage_TerminalScriptExecuted, terminalScriptType, connection.NameFormatted);

            WriteLocalLog(logMessage);

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogInfo(logMessage);
        }

        /// <summary>
        /// Appends message to any file, creating its folder and an empty file when missing. A path
        /// with no folder part, such as a bare "log.txt", gives an empty directory name and nothing
        /// is written. Exceptions from creating or writing are not caught here, unlike in
        /// WriteToFile.
        /// </summary>
        public static void LogToFile(string path, string message)
        {
            string directory = Path.GetDirectoryName(path);

            if (string.IsNullOrEmpty(directory))
                return; 

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);

                if (!Directory.Exists(directory) && !Directory.CreateDirectory(directory).Exists)
                    return;
            }

            if (!File.Exists(path))
            {
                // The using block only creates the file and releases the handle at once, so
                // File.AppendText below can open it.
                using (File.Create(path))
                {
                    //nothing
                }

                if (!File.Exists(path))
                    return;
            }

            // Close inside the try flushes the text. The finally disposes the writer again, which
            // StreamWriter allows, and it also releases the writer when Write throws.
            StreamWriter writter = File.AppendText(path);
            try
            {
                writter.Write(message);
                writter.Close();
            }
            finally
            {
                writter?.Dispose();
            }
        }

        /// <summary>
        /// details defaults to null, which gives an audit entry carrying only the user's name.
        /// </summary>
        public static void LogUserAdded(Entities.UserEntity user, string details = null)
        {
            if (user == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.UserAdded, user.UserSecurity.Name, details);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogUserDeleted(Entities.UserEntity user)
        {
            if (user == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.UserDeleted, user.UserSecurity.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogUserEdited(Entities.UserEntity user)
        {
            if (user == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.UserEdited, user.UserSecurity.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogUserResetPassword(Entities.UserEntity user)
        {
            if (user == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.UserResetPassword, user.UserSecurity.Name, null);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Sends a validation failure to the server log as an Action-category error with the
        /// message's title, text and ID. logMessage must not be null.
        /// </summary>
        public static void LogValidationError(Entities.ValidationLogMessage logMessage)
        {
            ConnectionManager.DataSource.Log.LogToServer(new LogServerInfo(logMessage.GetTitle(), logMessage.GetMessage(), LogMessageCategory.Action, LogMessageType.Error, logMessage.ID));
        }

        public static void LogVaultMasterPasswordChanged(Entities.RepositoryEntity repository)
        {
            if (repository == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, ConnectionLogMessage.VaultMasterPasswordChanged, repository.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Records a VPN close. In File mode the file line names the VPN and, in parentheses, the
        /// owner entry, leaving out whichever is missing. owner may be null, since CanLogConnection
        /// accepts it. The repository then comes from the VPN connection, or stays null when both
        /// are null.
        /// </summary>
        public static void LogVPNClosed(Connection owner, Connection vpnConnection)
        {
            string ownerName = string.Empty;
            if (owner != null)
                ownerName = $" ({owner.NameExpanded})";

            if (OptionManager.Options.LogConnection == LogConnectionType.File)
            {
                string vpnName = string.Empty;
                if (vpnConnection != null)
                    vpnName = vpnConnection.VPNName;
    
                string appLog = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)}] {BusinessResources.ConnectionLogMessage_CloseVPN} {vpnName}{ownerName}\r\n";
                WriteToFile(FileService.ConnectionLogFileName, appLog);
            }

            if (!CanLogInDataSource || !CanLogConnection(owner))
                return;

            string repositoryID = null;
            if (owner != null)
                repositoryID = owner.RepositoryID;
            else if (vpnConnection != null)
                repositoryID = vpnConnection.RepositoryID;

            LogVPNClosed(new LogVPNClosedInfo(owner, ConnectionManager.DataSourceID, repositoryID));
        }

        /// <summary>
        /// A null info writes nothing; otherwise this uses the usual offline-then-catch fallback.
        /// </summary>
        public static void LogVPNClosed(LogVPNClosedInfo logVPNClosedInfo)
        {
            if (logVPNClosedInfo == null)
                return;

            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogVPNClosed(logVPNClosedInfo);
                    return;
                }

                ConnectionManager.DataSource.Log.LogVPNClosed(logVPNClosedInfo);
            }
            catch
            {
                OfflineManager.LogVPNClosed(logVPNClosedInfo);
            }
        }

        /// <summary>
        /// Unlike LogVPNClosed, this needs a non-null connection. Its repository is read without a
        /// check, and in File mode its name and VPN name are too.
        /// </summary>
        public static void LogVPNOpened(Connection connection)
        {
            if (OptionManager.Options.LogConnection == LogConnectionType.File)
            {
                string appLog = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)}] {BusinessResources.ConnectionLogMessage_OpenVPN} {connection.NameExpanded} ({connection.VPN.VPNName})\r\n";
                WriteToFile(FileService.ConnectionLogFileName, appLog);
            }

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            LogVPNOpened(new LogVPNOpenedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// There is no null check on the info here. It then uses the usual offline-then-catch
        /// fallback.
        /// </summary>
        public static void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo)
        {
            try
            {
                if (OfflineManager.IsOffline)
                {
                    OfflineManager.LogVPNOpened(logVpnOpenedInfo);
                    return;
                }

                ConnectionManager.DataSource.Log.LogVPNOpened(logVpnOpenedInfo);
            }
            catch
            {
                OfflineManager.LogVPNOpened(logVpnOpenedInfo);
            }
        }

        /// <summary>
        /// Appends text, creating the file when it does not exist. Every exception, such as a
        /// missing folder or a locked file, is swallowed, so the caller is never interrupted and a
        /// failed write is lost without notice.
        /// </summary>
        public static void WriteToFile(string fileName, string text)
        {
            try
            {
                File.AppendAllText(fileName, text);
            }
            catch { }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Decides whether a connection's events reach the data source. Null counts as loggable,
        /// which lets through closes for deleted entries and VPN closes without an owner.
        /// Private-vault entries are excluded unless the data source settings include private vault
        /// logs.
        /// </summary>
        private static bool CanLogConnection(Connection connection)
        {
            if (connection == null)
                return true;

            // No need to log dynamic connection
            if (connection.IsDynamic && connection.IsQuickConnect == false)
                return false;

            if (connection.IsPrivate && !ConnectionManager.DataSourceSettings.IncludePrivateVaultLogs)
                return false;

            return true;
        }

        /// <summary>
        /// Handler for AppDomain unhandled exceptions, attached by Initialize. A thread abort goes
        /// only to the debug log. A non-Exception ExceptionObject becomes null through the as cast,
        /// and LogSilentError then returns without writing. Any failure inside the handler is
        /// swallowed.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = e.ExceptionObject as Exception;

                if (exception is ThreadAbortException)
                {
                    LogManager.LogDebug(exception);
                    return;
                }

                LogManager.LogSilentError(exception);
            }
            catch { }
        }

        /// <summary>
        /// Shared by the four attachment methods. The same text, "&lt;kind&gt; -
        /// '&lt;attachment&gt;' (&lt;entry name&gt;)", is written to the local file and stored as
        /// the detail of the edited record. connectionLogMessage tells the data source which kind
        /// it is.
        /// </summary>
        private static void LogAttachmentMessage(ConnectionLogMessage connectionLogMessage, Connection connection, string attachmentName)
        {
            if (connection == null)
                return;

            string info = string.Format("{0} - '{1}' ({2})", LocalizationManager.GetEnumText(connectionLogMessage), attachmentName, connection.NameExpanded);
            WriteLocalLog(info);

            if (!CanLogInDataSource || !CanLogConnection(connection))
                return;

            ConnectionManager.DataSource.Log.LogConnectionEdited(new LogConnectionAttachmentUpdatedInfo(connection, ConnectionManager.DataSourceID, connection.RepositoryID, info), connectionLogMessage);
        }

        /// <summary>
        /// The audit identifies a license by its serial.
        /// </summary>
        private static void LogLicense(DataSourceLicense license, ConnectionLogMessage logMessage)
        {
            if (license == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, logMessage, license.Serial);
            ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        private static void LogRepository(Entities.RepositoryEntity repository, ConnectionLogMessage logMessage)
        {
            if (repository == null)
                return;

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(ConnectionManager.DataSourceID, logMessage, repository.Name);
            ConnectionManager.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// The event is copied to a local before the null test, so a handler removed on another
        /// thread between the test and the call cannot cause a null invocation.
        /// </summary>
        private static void OnLogSilentRaised(Exception ex)
        {
            LogSilentEventHandler handler = LogManager.LogSilentRaised;
            if (handler != null)
            {
                handler(ex);
            }
        }

        private static void OnSpiceworksApiError(object sender, SpiceworksManager.ApiEventArgs eventArgs)
        {            
        }

        /// <summary>
        /// Forwards silent errors raised by the external manager's event to LogSilentError, which
        /// may show a prompt on development setups.
        /// </summary>
        private static void OnSpiceworksLogSilent(object sender, SpiceworksManager.LogEventArgs eventArgs)
        {
            LogSilentError(eventArgs.Exception);
        }

        /// <summary>
        /// Handles a UI thread exception. A disposed-icon error goes only to the debug log.
        /// Remaining exceptions are logged by LogError; if ErrorManager did not handle them, the
        /// application may go offline, and the error dialog appears only when that call does not
        /// return true. An error inside this handling is written through LogDebug and then
        /// swallowed.
        /// </summary>
        private static void OnThreadException(object sender, ThreadExceptionEventArgs t)
        {
            try
            {
                if (t.Exception is ObjectDisposedException && t.Exception.Message.Contains("Object name: 'Icon'."))
                {
                    string errorMessage = t.Exception.ToString();
                    if (OptionManager.Options.DisableStackTrace)
                        errorMessage = t.Exception.Message;

                    LogManager.LogDebug(errorMessage);
                    return;
                }

                // Stops here, without logging or showing anything, for the reentrant
                // SetCurrentCellAddressCore grid error and for any exception whose stack trace
                // does not contain "Daldevel". A null StackTrace would throw here and fall into
                // the catch below.
                if ((t.Exception is InvalidOperationException && t.Exception.Message.Contains("Operation is not valid because it results in a reentrant call to the SetCurrentCellAddressCore function.")) || !t.Exception.StackTrace.Contains("Daldevel"))
                    return;

                if (LogError(t.Exception))
                    return;

                if (OfflineManager.GoOfflineFromException() == true)
                    return;

                UIService.ShowErrorDetailMessage(t.Exception);
            }
            catch (Exception ex)
            {
                try
                {
                    LogManager.LogDebug(ex, false, true);
                }
                catch { }
            }
        }

        private static void ShowSilentErrorMessage(string message)
        {
            UIService.ShowSilentErrorMessage(message);
        }

        /// <summary>
        /// Active only when the connection-log option is File. It writes "[date time] text" plus
        /// CRLF to the connection log file, and the connection-event methods call it before their
        /// data-source gates.
        /// </summary>
        private static void WriteLocalLog(string log)
        {
            if (OptionManager.Options.LogConnection != LogConnectionType.File)
                return;

            string line = $"[{FormatManager.FormatDate(DateTime.Now, false)} {FormatManager.FormatTime(DateTime.Now, true)}] {log}\r\n";
            WriteToFile(FileService.ConnectionLogFileName, line);
        }

        private static string GetTypeName(Connection connection)
        {
            return ConnectionTypeService.GetTypeName(connection);
        }

        /// <summary>
        /// Runs once, on first use of LogManager, and attaches two handlers to the external
        /// manager's static events so its silent errors flow into this log.
        /// </summary>
        static LogManager()
        {
            SpiceworksManager.OnLogSilent += OnSpiceworksLogSilent;
            SpiceworksManager.OnApiError += OnSpiceworksApiError;
        }
        #endregion

        public delegate void LogMessageDelegate(string info);
        public delegate void LogSilentEventHandler(Exception ex);

        #region Events
        /// <summary>
        /// Raised from the silent-error path with the original exception, after ErrorManager
        /// declined to handle it and before the silent line is written.
        /// </summary>
        public static event LogSilentEventHandler LogSilentRaised;
        #endregion

        /// <summary>
        /// Runs action and routes any exception through HandleException, which catches its own
        /// failures, so HandleAction never lets an exception out.
        /// </summary>
        public static void HandleAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Applies the same decision chain as OnThreadException to an exception caught in code
        /// rather than by the thread hook: debug-log disposed-icon errors, filter, LogError, try
        /// offline, then show details.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            try
            {
                if (exception is ObjectDisposedException && exception.Message.Contains("Object name: 'Icon'."))
                {
                    string errorMessage = exception.ToString();
                    if (OptionService.Options.DisableStackTrace)
                        errorMessage = exception.Message;

                    LogDebug(errorMessage);
                    return;
                }

                // Same filter as OnThreadException: the reentrant grid error and exceptions whose
                // stack trace lacks "Daldevel" are dropped with nothing logged. Both handlers must
                // keep this filter in step.
                if ((exception is InvalidOperationException && exception.Message.Contains("Operation is not valid because it results in a reentrant call to the SetCurrentCellAddressCore function.")) || !exception.StackTrace.Contains("Daldevel"))
                    return;

                if (LogError(exception))
                    return;

                if (OfflineManager.GoOfflineFromException() == true)
                {
                    return;
                }

                UIService.ShowErrorDetailMessage(exception);
            }
            catch (Exception ex)
            {
                try
                {
                    LogManager.LogDebug(ex, false, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Attaches the unhandled-exception handler to the current AppDomain. Each call adds
        /// another subscription, so calling it twice makes every unhandled exception run the
        /// handler twice.
        /// </summary>
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }
    }
}
