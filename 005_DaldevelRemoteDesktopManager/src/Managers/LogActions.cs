/*
 * Runs actions on connection log entries. The edit methods show a dialog from UIService and,
 * unless it is canceled, copy its text into the entry and save it with UpdateLog. The view methods
 * only show a view, and the flag methods close entries through LogManager.
 * DoFlagAsClosedAutoRefresh is the periodic entry point: it passes a chain of checks, then hands
 * every opened connection log to FlagAsClosedAdvancedAutomatic, which closes each one older than
 * the configured number of days.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class LogActions
    {
        public static void DoFlagAsClosedAutoRefresh()
        {
            // The tick counter is reset before any check, so a tick counts as handled even when
            // one of the checks below returns early.
            TickManager.ResetTickCounter(nameof(LogActions));
            if (!ConnectionManager.IsReady || OfflineManager.IsOffline)
                return;
            // Closing entries needs three things at once: logging enabled on the data source,
            // support for automatic flagging, and the LogEdit right for the current user.
            if (!ConnectionManager.DataSource.IsLogged || !ConnectionManager.DataSource.Log.IsFlagAsClosedAutomaticallySupported || !SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.LogEdit))
                return;

            if (!ConnectionManager.DataSourceSettings.FlagAsClosedAutomatically)
                return;

            int daysLimit = ConnectionManager.DataSourceSettings.FlagAsClosedAutomaticallyDays;

            // A day count of zero or less turns the feature off, just as the setting flag does.
            if (daysLimit <= 0)
                return;

            FlagAsClosedAdvancedAutomatic(Kernel.ConnectionService.DataSource.Log.GetOpenedConnections(), daysLimit);
        }

        public static void EditLogClosePrompt(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            var logEntry = Kernel.UIService.ShowEditConnectionLogCloseConnectionCommentView(connectionLog);

            if (!logEntry.Canceled)
            {
                connectionLog.ClosePrompt = logEntry.Message;
                // Saving a close comment also overwrites the ticket number with whatever the
                // dialog returned.
                connectionLog.TicketNumber = logEntry.TicketNumber;
                Kernel.ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        public static void EditLogEntryComment(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null || OfflineManager.IsOffline) return;

            var logEntry = Kernel.UIService.ShowEditConnectionLogNote(connectionLog);

            if (!logEntry.Canceled)
            {
                connectionLog.Comment = logEntry.Message;
                Kernel.ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        public static void EditLogOpenPrompt(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            var logEntry = Kernel.UIService.ShowEditConnectionLogOpenConnectionComment(connectionLog);

            if (!logEntry.Canceled)
            {
                connectionLog.Prompt = logEntry.Message;
                // Saving an open comment overwrites the ticket number in the same way as the close
                // comment does.
                connectionLog.TicketNumber = logEntry.TicketNumber;
                Kernel.ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        public static void FlagAsClosed(Business.Entities.ConnectionLogEntity connectionLog)
        {
            // This offline check also covers the automatic path, since
            // FlagAsClosedAdvancedAutomatic closes each entry through this method.
            if (connectionLog == null || OfflineManager.IsOffline)
                return;

            LogManager.LogConnectionClosedManual(connectionLog);
        }

        public static void ViewLogClosePrompt(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            Kernel.UIService.ShowConnectionLogClosePrompt(connectionLog);
        }

        public static void ViewLogEntry(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            Kernel.UIService.ShowConnectionLogEntryView(connectionLog);
        }

        public static void ViewLogOpenPrompt(Business.Entities.ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            Kernel.UIService.ShowConnectionLogOpenPrompt(connectionLog);
        }

        private static void FlagAsClosedAdvancedAutomatic(Business.Entities.ConnectionLogEntity[] listConnectionLog, int daysLimit)
        {
            // A null or empty array, or a daysLimit of zero or less, closes nothing.
            if (!Utils.ArrayUtils.IsNullOrEmpty(listConnectionLog) && daysLimit > 0)
            {
                foreach (Business.Entities.ConnectionLogEntity connectionLog in listConnectionLog)
                {
                    // An entry is closed once StartDateTimeUTC plus daysLimit is in the past. For
                    // daysLimit 3, an entry started four days ago is closed and one started two
                    // days ago is kept. Entries with no start time are never closed here.
                    if (connectionLog.StartDateTimeUTC != null)
                        if (connectionLog.StartDateTimeUTC.Value.AddDays(daysLimit) < DateTime.UtcNow)
                            FlagAsClosed(connectionLog);
                }
            }
        }
    }
}
