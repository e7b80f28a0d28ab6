using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using Timer = System.Timers.Timer;

namespace Client.Views.Controls
{
	/// <summary>
	/// Warning popover that closes itself after 2 s, or sooner on a click, by fading in 0.1 steps
	/// every 100 ms.
	/// </summary>
	public class NotificationBox : Popover
	{
		[Builder.Object] private readonly Label lblText;
		[Builder.Object] private readonly Image imgWarning;

		private Timer timer;
		private Timer fadeOutTimer;

		public NotificationBox(string message) : 
			this(message, BuilderHelper.CreateBuilder())
		{
		}

		private NotificationBox(string message, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Static flag shared by all instances; it is cleared only when one of them is
			// destroyed.
			InUse        = true;
			lblText.Text = message;
			imgWarning.Pixbuf = (Gdk.Pixbuf) ImageResources.WarningLarge;
			ButtonPressEvent += StartFadeOut;
		}

		public static bool InUse { get; private set; }

		public new void Popup()
		{
			base.Popup();

			timer         = new Timer(2000);
			timer.Elapsed += StartFadeOut;
			timer.Start();
		}

		private void StartFadeOut(object sender, EventArgs args)
		{
			// Runs on either the timer thread or a click; timer is only set by Popup, so a click
			// before Popup has nothing to stop.
			timer.Stop();
			timer.Close();
			ButtonPressEvent -= StartFadeOut;

			fadeOutTimer         = new Timer(100);
			fadeOutTimer.Elapsed += OnFadeOutTick;
			fadeOutTimer.Start();
		}

		private void OnFadeOutTick(object sender, System.Timers.ElapsedEventArgs args)
		{
			// Runs on a timer thread. About ten ticks take opacity from 1 to 0; each step, and then
			// the hide, is passed to the UI thread.
			ThreadManager.Invoke(() => Opacity -= 0.1);

			if (Opacity == 0)
			{

				fadeOutTimer.Stop();
				fadeOutTimer.Close();

				ThreadManager.Invoke(Hide);
			}
		}

		private void OnClosed(object sender, EventArgs args)
		{
			RelativeTo = null;
			Destroy();
		}

		private void OnDestroyed(object sender, EventArgs args)
		{
			InUse = false;
			// A popover closed before its fade ends stops its timers, which would otherwise act on
			// it once destroyed.
			timer?.Close();
			fadeOutTimer?.Close();
		}
	}
}
