/*
 * Waits in a modal dialog until PortKnockManager reports that the knock sequence is complete. A
 * one-second timer, started in the constructor, pulses the bar on the UI thread and polls
 * SequenceCompleted. On completion it stops the timer and responds Ok. Cancel stops the timer and
 * responds Cancel, so no later tick can respond.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Timer = System.Timers.Timer;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaitingForPortKnockWindow : BaseModalDialog
    {
        [ObjectAttribute] private readonly ProgressBar progressBar;
        
        private readonly Timer timer;


        public WaitingForPortKnockWindow() : this(Helpers.BuilderHelper.CreateBuilder())
        {
            progressBar.Pulse();
        }

        private WaitingForPortKnockWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            timer = new Timer(1000);
            timer.Elapsed += TimerTick;
            timer.Start();
        }


        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // update time indicator
            ThreadManager.BeginInvoke(() => progressBar.Pulse(), true);

            // Until the sequence is reported complete, the tick only pulses and the timer keeps
            // running.
            if (!PortKnockManager.SequenceCompleted)
            {
                return;
            }

            
            // The timer is stopped before Respond, so the Ok response is sent once.
            timer.Stop();

            ThreadManager.Invoke(() =>
            {
                Respond(Gtk.ResponseType.Ok);
                Hide();
            }, false, false);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            timer.Stop();
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }

    }
}
