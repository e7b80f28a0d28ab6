/*
 * Types a configured macro into a session after a delay. Execute starts a timer that carries both
 * connection entries; its Elapsed handler shows an optional status tooltip and then sends the
 * macro keystrokes to the session with the tool's per-key and per-command delays. Execute returns
 * null at once, so the macro runs later on the timer's thread.
 */
using System.Timers;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Timer = System.Timers.Timer;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class MacroSessionToolRunner : BaseSessionToolRunner
    {
        /// <summary>
        /// Timer subclass that carries the session and tool entries, so the Elapsed handler can
        /// read them back from the sender.
        /// </summary>
        private class MacroExecutionTimer : Timer
        {
            private readonly Connection session;
            private readonly Connection sessionToolConnection;

            public MacroExecutionTimer(Connection session, Connection sessionToolConnection)
            {
                this.session = session;
                this.sessionToolConnection = sessionToolConnection;
            }

            public Connection Session
            {
                get
                {
                    return this.session;
                }
            }

            public Connection SessionToolConnection
            {
                get
                {
                    return this.sessionToolConnection;
                }
            }
        }

        public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
        {
            // Execute sequentially to give the time to the session to be ready
            if (!string.IsNullOrEmpty(sessionToolConnection.Events.AfterConnectionTypingMacro))
            {
                var executeTimer = new MacroExecutionTimer(session, sessionToolConnection);
                executeTimer.Elapsed += this.ExecuteTimer_Elapsed;

                // Wait half a second plus the initial delay before executing the macro
                executeTimer.Interval = 500 + sessionToolConnection.Events.AfterConnectionTypingMacroInitialDelay * 1000;
                executeTimer.Start();
            }

            return null;
        }

        private void ExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var sendMacroTimer = sender as Timer;
            // System.Timers.Timer repeats by default, so stopping it first keeps the macro from
            // being typed again on each interval.
            sendMacroTimer.Stop();
            var executeTimer = sendMacroTimer as MacroExecutionTimer;

            if (executeTimer == null)
            {
                return;
            }

            // The tooltip needs the session name and can be turned off by a user option; the macro
            // is sent either way.
            if (executeTimer.Session != null && !OptionService.DisableExecuteTypingMacroBalloon)
            {
                var text = string.Format(MsgResources.ExecutingMacroForX, executeTimer.Session.NameFormatted);
                UserNotificationService.ShowStatusToolTip(ApplicationService.ApplicationName, text,
                    ImageResources.RibbonExecuteMacroLarge);
            }

            SendKeyService.Send(executeTimer.SessionToolConnection.Events.AfterConnectionTypingMacro,
                executeTimer.SessionToolConnection.Events.AfterConnectionTypingMacroDelayValue,
                executeTimer.SessionToolConnection.Events.AfterConnectionTypingMacroCommandDelayValue,
                executeTimer.Session, SecurityManager.AllowSendKeyPassword);
        }
    }
}
