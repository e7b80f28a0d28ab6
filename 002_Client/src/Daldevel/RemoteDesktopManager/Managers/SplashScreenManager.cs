using System;
using System.Threading;
using Client.Windows;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class SplashScreenManager
	{
		private static Gtk.Window SplashWindow;

		public static bool IsSplashScreenVisible => SplashWindow != null;

		public static void HideSplashScreen()
		{
			if (SplashWindow == null) { return; }

			// SplashWindow is only cleared inside the invoked action, so two quick calls can both
			// pass the null check above; the action checks it again.
			ThreadManager.Invoke(() =>
			{
				if (SplashWindow == null) { return; }
				SplashWindow.Destroy();
				SplashWindow = null;
			});
		}

		public static void ShowSplashScreen(Gtk.Window parent)
		{
			if (SplashWindow != null) { return; }

			ThreadManager.Invoke(() =>
			{
				SplashWindow = new SplashScreenWindow(parent);
				// The background thread polls every 100 ms until the UI is ready or the splash has
				// been closed, then hides it.
				var thread = new Thread(OnShowSplashScreen) { IsBackground = true };
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				SplashWindow.Show();
			});
		}

		private static void OnShowSplashScreen()
		{
			try {
				try {
					while (!UIManager.Ready && SplashWindow != null) { Thread.Sleep(100); }
				} finally {
					// Hiding happens in a finally block so the splash still closes if polling
					// throws.
					HideSplashScreen();
				}
			} catch (Exception e) {
				LogManager.LogDebug(e);
			}
		}
	}
}
