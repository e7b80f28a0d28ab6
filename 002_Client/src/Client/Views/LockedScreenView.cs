/*
 * Shows a lock screen with the application icon and a password entry. The view is built from a
 * Gtk.Builder definition, and OnVerifyPassword asks LockService to unlock the application with the
 * typed password. On success it calls UIService.UnlockUI.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views
{
    public class LockedScreenView : Gtk.Box
    {
        #pragma warning disable 649, 169
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Image imgApplication;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Entry txtPassword;
        #pragma warning restore 649, 169

        public LockedScreenView()
            : this(BuilderHelper.CreateBuilder())
        { }

        private LockedScreenView(Gtk.Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var img = Gdk.Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Resources.Images.icon.icns"));
            // The icon is loaded from an embedded resource and scaled to 128 by 128 pixels with
            // bilinear interpolation.
            imgApplication.Pixbuf = img.ScaleSimple(128, 128,  Gdk.InterpType.Bilinear);  
        }

        private void OnVerifyPassword(object sender, EventArgs args)
        {
            string password = txtPassword.Text;
            // The entry is cleared before verification, so the typed text is removed whether the
            // check succeeds, fails or throws.
            txtPassword.Text = string.Empty;

            try
            {
                if (LockService.EnsureApplicationUnlocked(password))
                {
                    UIService.UnlockUI();
                }
            }
            catch (Exception ex)
            {
                // A failed unlock attempt that throws is passed to the exception handler, and the
                // screen stays locked.
                LogManager.HandleException(ex);
            }
        }
    }
}
