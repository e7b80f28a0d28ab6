/*
 * Waits for a web authentication flow to finish while a progress bar pulses. A one-second timer,
 * created in the private constructor and started in the public one, polls WebAuthentication on
 * each tick. Completion closes the dialog with Ok, and a device timeout closes it with Cancel;
 * completion is checked first. The Cancel button closes the timer and responds with Cancel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Timer = System.Timers.Timer;

namespace Client.Windows
{
	public class WaitingForLucidWindow : BaseModalDialog
	{
		[Builder.Object] private readonly ProgressBar progressBar;

		private readonly Timer timer;

		public WaitingForLucidWindow() : this(BuilderHelper.CreateBuilder())
		{
			progressBar.Pulse();
			timer.Start();
		}

		private WaitingForLucidWindow(Builder builder)
			: base(builder.GetRawOwnedObject("WaitingForLucidWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			timer = new Timer(1000);
			timer.Elapsed += Timer_Login_Tick;
		}

		private void Timer_Login_Tick(object sender, EventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so all widget work goes through ThreadManager.
			ThreadManager.BeginInvoke(() => progressBar.Pulse(), true);
			if (WebAuthentication.AuthenticationComplete)
			{
				timer.Enabled = false;
				timer.Close();

				ThreadManager.Invoke(()=>
				{
					Respond(ResponseType.Ok);
					Hide();
				});
			}
			else if (WebAuthentication.DeviceTimeoutHit)
			{
				// A device timeout also stops the timer, but it ends the dialog with Cancel rather
				// than Ok.
				timer.Enabled = false;
				timer.Close();

				ThreadManager.Invoke(()=>
				{
					Respond(ResponseType.Cancel);
					Hide();
				});
			}
		}

		private void OnCancel(object sender, EventArgs e)
		{
			timer.Close();
			Respond(ResponseType.Cancel);
			Hide();
		}
	}
}
