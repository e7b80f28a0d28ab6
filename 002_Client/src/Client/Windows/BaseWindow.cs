/*
 * Base window that loads the application icon and registers itself with UIManager as the modal
 * window when built, then unregisters when it is hidden.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Windows
{
	public class BaseWindow : Gtk.Window
	{
		protected BaseWindow(Gtk.WindowType type) : base(type)
		{
			Initialize();
		}

		protected BaseWindow(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		private void Initialize()
		{
			UIManager.RegisterModalWindow(this);
			Icon = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Resources.Images.icon.icns"));

			Hidden += OnHidden;
		}

		private void OnHidden(object sender, EventArgs args)
		{
			UIManager.UnregisterModalWindow();
			// Unhooking the handler makes the unregister happen once, even if the window is hidden
			// again later.
			Hidden -= OnHidden;
		}
	}
}
