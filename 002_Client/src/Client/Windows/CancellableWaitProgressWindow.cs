/*
 * Shows a pulsing progress dialog while an action runs on a background task, and closes it with Ok
 * when the action ends or with Cancel when the user cancels. The private constructor starts the
 * task, and the public one then pulses the bar and starts a one-second timer that keeps pulsing it
 * through the UI thread.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Action = System.Action;
using Timer = System.Timers.Timer;

namespace Client.Windows
{
    public class CancellableWaitProgressWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ProgressBar progressBar;

        [Builder.Object] private readonly Label lblMessage;

        private readonly Timer timer;
        private Action action;
        private Action cancelAction;

        public CancellableWaitProgressWindow(string message, Action action, Action cancelAction) :
            this(message, action, cancelAction, BuilderHelper.CreateBuilder())
        {
            progressBar.Pulse();
            timer.Start();
        }

        private CancellableWaitProgressWindow(string message, Action action, Action cancelAction, Builder builder)
            : base(builder.GetRawOwnedObject("window"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.action = action;
            this.cancelAction = cancelAction;
            this.lblMessage.Text = message;

            timer = new Timer(1000);
            timer.Elapsed += Timer_Login_Tick;

            // The action runs on the thread pool so the dialog stays responsive.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.action?.Invoke();
                }
                catch (Exception e)
                {
                    // Errors other than TryGoOfflineException are logged, and the dialog still
                    // closes through finally.
                    if (!ErrorManager.IsException<TryGoOfflineException>(e))
                    {
                        LogManager.LogSilentError(e, true);
                    }
                }
                finally
                {
                    // Runs whether the action succeeded or threw. Closing the timer stops the
                    // pulses, and Ok is sent only while the dialog is still visible.
                    ThreadManager.Invoke(() =>
                    {
                        timer.Close();
                        if (this.Visible)
                        {
                            Respond(ResponseType.Ok);
                        }
                    }, false, false);
                }
            });
        }

        private void Timer_Login_Tick(object sender, EventArgs e)
        {
            // Elapsed fires off the UI thread, so the pulse is marshalled onto it.
            ThreadManager.BeginInvoke(() => progressBar.Pulse(), true);
        }

        /// <summary>
        /// This handler does not stop the background action; it only calls cancelAction and answers
        /// Cancel.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            timer.Close();

            cancelAction?.Invoke();
            this.Respond(ResponseType.Cancel);
        }
    }
}
