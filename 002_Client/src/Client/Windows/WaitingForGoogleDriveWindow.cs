/*
 * Waits in a modal dialog while a Google Drive sign-in runs in the background. The constructor
 * starts a one-second timer and launches GoogleDriveManager.DoGoogleDriveAuthentication on a
 * background thread, storing its result in GoogleDriveAuthenticationResult. Each tick pulses the
 * bar and checks GoogleDriveManager.GoogleDriveLoginCode. Once that code is non-empty, the tick
 * stops the timer and responds Ok. Cancel stops the timer and responds Cancel.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System.Timers;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaitingForGoogleDriveWindow : BaseModalDialog
    {
        [ObjectAttribute] private readonly ProgressBar progressBar;

        private readonly Timer timer;

        public WaitingForGoogleDriveWindow() : this(Helpers.BuilderHelper.CreateBuilder())
        {
            progressBar.Pulse();
        }

        /// <summary>
        /// Holds (string.Empty, false) until the background authentication returns; the background
        /// thread then overwrites it. The Ok response is triggered by GoogleDriveLoginCode, not by
        /// this field.
        /// </summary>
        public (string code, bool authentication) GoogleDriveAuthenticationResult = (string.Empty, false);

        private WaitingForGoogleDriveWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            timer = new Timer(1000);
            timer.Elapsed += TimerTick;
            timer.Start();

            ThreadManager.ExecuteInBackground((o) =>
            {
                GoogleDriveAuthenticationResult = GoogleDriveManager.DoGoogleDriveAuthentication();
            });
        }


        /// <summary>
        /// Runs on a timer thread every second; Pulse is posted to the UI thread without waiting,
        /// and Respond and Hide are marshalled through ThreadManager.Invoke.
        /// </summary>
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            // update time indicator
            ThreadManager.BeginInvoke(() => progressBar.Pulse(), true);

            // An empty or null login code means sign-in is still pending, so the timer keeps
            // running.
            if (string.IsNullOrEmpty(GoogleDriveManager.GoogleDriveLoginCode))
            {
                return;
            }

            // The timer is stopped before responding, so later ticks cannot call Respond a second
            // time.
            timer.Enabled = false;
            timer.Stop();

            ThreadManager.Invoke(() =>
            {
                Respond(Gtk.ResponseType.Ok);
                Hide();
            }, false, false);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // The timer is stopped first, so a tick that sees a login code after Cancel cannot
            // also respond Ok.
            timer.Enabled = false;
            timer.Stop();
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }

    }
}
