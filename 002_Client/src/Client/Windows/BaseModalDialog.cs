/*
 * Base for modal GTK dialogs: construction parents the dialog to the current modal window,
 * registers it with UIManager and hides the splash screen; the first Hidden event unregisters it.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    public class BaseModalDialog : Dialog
    {
        protected BaseModalDialog(IntPtr handle) : base(handle)
        {
            TransientFor = UIManager.GetCurrentModalWindow();
            UIManager.RegisterModalWindow(this);
            Hidden += OnHidden;
            SplashScreenManager.HideSplashScreen();
        }

        private void OnHidden(object sender, EventArgs args)
        {
            UIManager.UnregisterModalWindow();
            Hidden -= OnHidden;
        }
    }
}
