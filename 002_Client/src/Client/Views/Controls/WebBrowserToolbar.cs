/*
 * A browser toolbar whose buttons forward navigation, find, login-fill and typing-macro commands
 * to the controller in Controller. With no controller most handlers do nothing, and
 * SetControlStates disables or hides the matching buttons. Only OnShown calls SetControlStates
 * here, so the button states reflect the controller as of the last call. When a policy or data
 * source setting asks for it, a one-minute timer started on show sets a flag, and after that login
 * auto-fill is refused for the rest of the toolbar's life.
 */
using Client.Helpers;
using System;
using System.Diagnostics;
using System.Drawing;
using Client.Interfaces;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Image = Gtk.Image;
using Timer = System.Timers.Timer;

namespace Client.Views.Controls
{
	public class WebBrowserToolbar : Box
	{
		[Builder.Object] private readonly Button butBack;
		[Builder.Object] private readonly Button butForward;
		[Builder.Object] private readonly Button butFillLogin;
		[Builder.Object] private readonly Button butTypingMacro;
		[Builder.Object] private readonly Button butFind;
		[Builder.Object] private readonly Button butGo;
		[Builder.Object] private readonly Entry txtUrl;
		[Builder.Object] private readonly Image imgFavicon;
		[Builder.Object] private readonly Spinner spinner;

		private readonly Timer blockAutoFillTimer;
		private bool autoLoginTimedOut;

		public WebBrowserToolbar() :
			this(BuilderHelper.CreateBuilder())
		{
		}

		private WebBrowserToolbar(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			ShowUrl = true;

			// Block auto-fill for 1 minute since the conn has been added
			blockAutoFillTimer         =  new Timer(60000);
			blockAutoFillTimer.Elapsed += BlockAutoFillTimerTick;
		}

		public IWebBrowserToolbarController Controller { get; set; }

		public Connection CurrentConnection { get; set; }

		public bool ShowUrl { get; set; }

		public string Url
		{
			get => txtUrl.Text;
			set => txtUrl.Text = value;
		}

		public Daldevel.Drawing.Image Favicon
		{
			get => (Daldevel.Drawing.Image) imgFavicon.Pixbuf;
			set
			{
				if (value != null)
				{
					// The favicon is scaled to 32 by 32 pixels, and a null value keeps the old
					// pixbuf but hides the image.
					imgFavicon.Pixbuf = (Pixbuf) ImageUtils.ResizeImage(value, 32, 32);
				}

				imgFavicon.Visible = value != null;
			}
		}

		public void StartProgressRoller()
		{
			spinner.Active = true;
		}

		public void StopProgressRoller()
		{
			spinner.Active = false;
		}

		public void SetControlStates()
		{
			butFillLogin.Sensitive   = Controller != null && Controller.SupportAutoFillLogin;
			butTypingMacro.Sensitive = Controller != null && Controller.SupportTypingMacro;
			butBack.Sensitive        = Controller != null && Controller.CanGoBack;
			butForward.Sensitive     = Controller != null && Controller.CanGoForward;
			butFind.Visible          = Controller != null && Controller.CanFind;
			txtUrl.Visible           = ShowUrl;
			butGo.Visible            = ShowUrl;

			// A visible favicon is replaced by the one looked up for the current URL text, with
			// the web icon as a fallback, again scaled to 32 by 32.
			if (imgFavicon.Visible)
			{
				imgFavicon.Pixbuf = (Pixbuf) ImageUtils.ResizeImage((Daldevel.Drawing.Image) ImageManager.GetFavicon(txtUrl.Text, ImageResources.RibbonWebLarge).ToPixbuf(), 32, 32);
			}
		}

		/// <summary>
		/// Runs on a timer thread once the minute has passed. It only stops the timer and sets the
		/// flag, and nothing here clears the flag again.
		/// </summary>
		private void BlockAutoFillTimerTick(object sender, EventArgs e)
		{
			blockAutoFillTimer.Enabled = false;
			blockAutoFillTimer.Stop();
			autoLoginTimedOut = true;
		}

		private void OnShown(object sender, EventArgs args)
		{
			// A null data source or null settings count as not asking for the delay.
			if (PolicyManager.Policy.DisableWebsiteCredentialAutoFillAfterDelay ||
			    ConnectionManager.DataSource?.GetDataSourceSettings()?.DisableWebsiteCredentialAutoFillAfterDelay == true)
			{
				blockAutoFillTimer.Start();
			}

			SetControlStates();
		}

		private void OnBack(object sender, EventArgs args)
		{
			Controller?.GoBack();
		}

		private void OnForward(object sender, EventArgs args)
		{
			Controller?.GoForward();
		}

		private void OnRefresh(object sender, EventArgs args)
		{
			Controller?.RefreshPage();
		}

		private void OnHome(object sender, EventArgs args)
		{
			Controller?.NavigateHome();
		}

		private void OnStop(object sender, EventArgs args)
		{
			Controller?.Stop();
		}

		private void OnFillLogin(object sender, EventArgs args)
		{
			if (Controller == null)
			{
				return;
			}

			// The checks run in order: entries from an external repository are refused first, then
			// a passed delay or an unready ConnectionManager. Only after both is the fill done,
			// with its out result discarded.
			if (CurrentConnection != null && CurrentConnection.IsExternalRepository)
			{
				UIManager.ShowErrorMessage(MsgResources.AccessDeniedPleaseSelectTheEntrysVaultToProceed);
				return;
			}

			if (autoLoginTimedOut || !ConnectionManager.IsReady)
			{
				UIManager.ShowErrorMessage(MsgResources.TheLoginAutoFillDelayHasPassedReconnectAndTryAgain);
				return;
			}

			Controller.FillAutoLogin(false, out _);
		}

		private void OnTypingMacro(object sender, EventArgs args)
		{
			Controller.ExecuteTypingMacro();
		}

		private void OnOpenCurrentUrlExternally(object sender, EventArgs args)
		{
			try
			{
				// xdg-open hands the URL to the desktop's default handler, and a failure to start
				// it is only logged.
				Process.Start("xdg-open", Url);
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		private void OnFind(object sender, EventArgs args)
		{
			Controller?.Find();
		}

		private void OnGo(object sender, EventArgs args)
		{
			if (!txtUrl.Text.StartsWith("http://") && !txtUrl.Text.StartsWith("https://"))
			{
				txtUrl.Text = $@"https://{txtUrl.Text}";
			}

			Controller?.Navigate();
		}

		private void OnUrlFocus(object sender, FocusInEventArgs args)
		{
			// Dirty focus fix.
			GLib.Timeout.Add(50, () =>
			{
				// Start 0 and end -1 select the whole text, and returning false makes the timeout
				// run only once.
				txtUrl.SelectRegion(0, -1);
				return false;
			});
		}
	}
}
