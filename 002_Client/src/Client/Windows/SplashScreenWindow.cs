/*
 * A borderless, modal, always-on-top splash window with a logo, centred and transient for its
 * parent. It uses the screen's RGBA visual so transparent parts of the logo can show through, and
 * it shows itself at the end of the constructor.
 */
using Client.Helpers;
using Gdk;
using Gtk;
using Image = Gtk.Image;
using WindowType = Gtk.WindowType;

namespace Client.Windows
{
    public class SplashScreenWindow : Gtk.Window
    {
        public SplashScreenWindow(Gtk.Window parent) : base(WindowType.Toplevel)
        {
            AppPaintable = true;
            Decorated = false;
            Modal = true;
            KeepAbove = true;

            TransientFor = parent;

            SetDefaultSize(600, 400);
            TypeHint = WindowTypeHint.Splashscreen;
            Visual = Screen.RgbaVisual;
            WindowPosition = WindowPosition.Center;

            Icon = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Resources.Images.icon.icns"));

            Add(Image.LoadFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Resources.Images.SplashScreenLogo.png")));

            ShowAll();
        }
    }
}
