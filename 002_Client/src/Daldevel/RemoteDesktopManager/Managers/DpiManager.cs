namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The scale of the display the program runs on (GDK's scale factor of the first monitor):
    /// 100 percent on a normal screen, 200 on a HiDPI one.
    /// </summary>
    public static class DpiManager
    {
        public static bool IsHDPI => ScalePercent > 100;

        public static int ScalePercent
        {
            get
            {
                var monitor = Gdk.Display.Default?.GetMonitor(0);
                return (monitor?.ScaleFactor ?? 1) * 100;
            }
        }

        /// <summary>
        /// A size in pixels of a normal screen, in pixels of this display.
        /// </summary>
        public static int ScaleSize(this int size)
        {
            return size * ScalePercent / 100;
        }
    }
}
