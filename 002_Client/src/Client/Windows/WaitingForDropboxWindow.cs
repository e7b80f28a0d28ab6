/*
 * Shows a pulsing progress bar until DropBoxManager reports a non-empty access token, then closes
 * with Ok; the Cancel button closes with Cancel. The private constructor creates the one-second
 * timer and the public one starts it, so the timer exists before Start is called.
 */
using System.Threading;
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Timer = System.Timers.Timer;

namespace Client.Windows
{
	public class WaitingForDropboxWindow : BaseModalDialog
	{
		[Builder.Object] private readonly ProgressBar progressBar;

		private readonly Timer timer;

		public WaitingForDropboxWindow() : this(BuilderHelper.CreateBuilder())
		{
			progressBar.Pulse();
			timer.Start();
		}

		private WaitingForDropboxWindow(Builder builder)
			: base(builder.GetRawOwnedObject("WaitingForDropboxWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			timer = new Timer(1000);
			timer.Elapsed += Timer_Login_Tick;
		}

		private void Timer_Login_Tick(object sender, EventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so the pulse and the response are handed to
			// ThreadManager instead of touching widgets here.
			ThreadManager.BeginInvoke(() => progressBar.Pulse(), true);
			if (string.IsNullOrEmpty(DropBoxManager.DropboxAccessToken))
				return;
			
			// The timer is disabled and closed before Ok is sent, so no further ticks are
			// scheduled.
			timer.Enabled = false;
			timer.Close();

			ThreadManager.Invoke(()=>
			{
				Respond(ResponseType.Ok);
				Hide();
			});
		}

		private void OnCancel(object sender, EventArgs e)
		{
			timer.Enabled = false;
			timer.Close();
			
			Respond(ResponseType.Cancel);
			Hide();
		}
	}
}
