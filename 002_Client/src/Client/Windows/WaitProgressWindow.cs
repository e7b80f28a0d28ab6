/*
 * Shows a message with a progress bar that pulses every 500 ms until the window is destroyed. The
 * private constructor builds the widgets and the timer. The public constructor then sets the text,
 * pulses once and starts the timer. Each tick runs on a System.Timers thread and passes the pulse
 * to ThreadManager.Invoke. OnDestroyed stops the timer and detaches the handler.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using Window = Gtk.Window;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaitProgressWindow : BaseModalDialog
    {
        [ObjectAttribute] private readonly ProgressBar progressBar;
        [ObjectAttribute] private readonly Label lblMessage;

        private readonly Timer timer;


        public WaitProgressWindow(string message) : this(Helpers.BuilderHelper.CreateBuilder())
        {
            lblMessage.Text = message;
            progressBar.Pulse();
            timer.Start();
        }


        private WaitProgressWindow(Builder builder) : base(builder.GetRawOwnedObject("WaitProgressWindow"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            // Stopping the timer is left to the tick handler and OnDestroyed; the timer is only
            // created and wired here.
            timer = new Timer(500);
            timer.Elapsed += Timer_Login_Tick;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // The timer is disabled and unhooked so that no later tick tries to pulse a destroyed
            // progress bar.
            timer.Enabled = false;
            timer.Elapsed -= Timer_Login_Tick;
        }

        private void Timer_Login_Tick(object sender, EventArgs e)
        {
            // Disabling the timer around the invoke keeps a slow UI call from overlapping with the
            // next tick. Re-enabling it restarts the 500 ms interval.
            timer.Enabled = false;

            ThreadManager.Invoke(() =>
            {
                progressBar.Pulse();
            }, false, false);

            timer.Enabled = true;
        }
    }
}
