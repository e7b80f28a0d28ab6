/*
 * Maps a DisplayMonitor choice to a GDK monitor and moves windows onto it. GetAllScreens reads
 * every monitor of the default display and can sort them left to right, then top to bottom.
 * GetDestinationScreen wraps the monitors in ConvertedScreen, which copies Geometry and Workarea
 * into ConvertedRectangle values. It then chooses one by mode, falling back to the primary or
 * first monitor. MoveToDisplayMonitor resolves the target through Kernel.ScreenHelperService and
 * moves the native window to that monitor's origin.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Rectangle = Gdk.Rectangle;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class ScreenHelperService : IScreenHelperService, IService
    {
        public string ServiceName
        {
            get
            {
                return "ScreenHelperService";
            }
        }
        public Gdk.Monitor[] GetAllScreens(bool sorted = true)
        {
            var monitors = new List<Gdk.Monitor>();
            var display = Gdk.Display.Default;
            int count = display.NMonitors;

            for (int i = 0; i < count; i++)
                monitors.Add(display.GetMonitor(i));

            // Each monitor is rewrapped as a new Gdk.Monitor over the same native handle.
            IEnumerable<Gdk.Monitor> screens = monitors.Select(s => new Gdk.Monitor(s.Handle));

            if (sorted)
                screens = screens.OrderBy(s => s.Geometry.Left).ThenBy(s => s.Geometry.Top);

            return screens.ToArray();
        }

        public IScreen GetDestinationScreen(DisplayMonitor displayMonitor)
        {
            if (displayMonitor == DisplayMonitor.SameAsMainWindow)
                return GetMainDestinationScreen();

            var allScreens = GetAllScreens(true);

            if (allScreens == null)
                return null;

            ConvertedScreen[] screens = allScreens.Select(s => new ConvertedScreen(s)).ToArray();

            // This is the default answer: the monitor reporting primary, or the first in sorted
            // order when none does.
            ConvertedScreen screen = screens.FirstOrDefault(s => s.Primary) ?? screens[0];

            if (displayMonitor == DisplayMonitor.UseOptions)
                displayMonitor = OptionManager.Options.DefaultDisplayMonitor;

            if (displayMonitor == DisplayMonitor.SameAsMainWindow)
                return GetMainDestinationScreen();

            if (displayMonitor == DisplayMonitor.PrimaryScreen)
                return screen;

            // SecondaryScreen takes the first monitor in display order that is not the primary
            // one, not sorted order, so it may not match Monitor2.
            if (displayMonitor == DisplayMonitor.SecondaryScreen && allScreens.Length > 1)
            {
                var unsorted = GetAllScreens(false);
                // Uses display order: if index 1 is primary, index 0 is taken, otherwise index 1.
                // For example, [A, B primary, C] yields A, and [A primary, B, C] yields B.
                return new ConvertedScreen(unsorted[1].IsPrimary ? unsorted[0] : unsorted[1]);
            }

            // MonitorN picks the Nth monitor in sorted order only when at least N exist. For
            // example, Monitor3 with two monitors breaks out and returns the default screen.
            switch (displayMonitor)
            {
                case DisplayMonitor.Monitor1:
                    if (allScreens.Length >= 1)
                        return screens[0];
                    break;
                case DisplayMonitor.Monitor2:
                    if (allScreens.Length >= 2)
                        return screens[1];
                    break;
                case DisplayMonitor.Monitor3:
                    if (allScreens.Length >= 3)
                        return screens[2];
                    break;
                case DisplayMonitor.Monitor4:
                    if (allScreens.Length >= 4)
                        return screens[3];
                    break;
                case DisplayMonitor.Monitor5:
                    if (allScreens.Length >= 5)
                        return screens[4];
                    break;
                case DisplayMonitor.Monitor6:
                    if (allScreens.Length >= 6)
                        return screens[5];
                    break;
            }
            // Also reached for SecondaryScreen when there is only one monitor, which then yields
            // the primary or first monitor.
            return screen;
        }

        public IScreen GetMainDestinationScreen()
        {
            // When no main window or screen is available, the display's primary monitor is used.
            if ((UIManager.FrmMain.GetMainWindow() == null || UIManager.FrmMain.GetMainWindow().Screen == null))
                return new ConvertedScreen(Gdk.DisplayManager.Get().DefaultDisplay.PrimaryMonitor);

            // Otherwise the monitor containing the main window is chosen.
            var monitor = Gdk.DisplayManager.Get().DefaultDisplay.GetMonitorAtWindow(UIManager.FrmMain.GetMainWindow());

            return new ConvertedScreen(monitor);
        }

        /// <summary>
        /// Does nothing unless the window wraps a Gdk.Window and a destination screen is found.
        /// </summary>
        public void MoveToDisplayMonitor(IWindow window, DisplayMonitor displayMonitor)
        {
            // Only a Client.Window exposes NativeWindow; any other IWindow gives null and the
            // method returns without moving anything.
            var dpi_window = (window as Client.Window)?.NativeWindow;
            
            if (dpi_window == null)
                return;

            // The target is resolved through Kernel.ScreenHelperService, so whichever
            // implementation is registered there decides the screen, not necessarily this
            // instance.
            var ds = Kernel.ScreenHelperService.GetDestinationScreen(displayMonitor);

            if (ds == null)
                return;

            // Moves the window passed in to the top-left corner of the target monitor.
            dpi_window.Move((int)ds.Bounds.X, (int)ds.Bounds.Y);
        }

        /// <summary>
        /// CaptionHeight has no setter and neither constructor assigns it, so it stays 0.
        /// </summary>
        class ConvertedScreen : IScreen
        {
            public ConvertedScreen(ConvertedRectangle bounds, bool isPrimary, ConvertedRectangle workingArea)
            {
                Bounds = bounds;
                Primary = isPrimary;
                WorkingArea = workingArea;
            }

            /// <summary>
            /// Copies every field of Geometry and Workarea into doubles, so the result no longer
            /// depends on Gdk rectangle types.
            /// </summary>
            public ConvertedScreen(Gdk.Monitor monitor)
            {
                Bounds = new ConvertedRectangle
                {
                    Bottom = monitor.Geometry.Bottom,
                    Height = monitor.Geometry.Height,
                    Left = monitor.Geometry.Left,
                    Right = monitor.Geometry.Right,
                    Top = monitor.Geometry.Top,
                    Width = monitor.Geometry.Width,
                    X = monitor.Geometry.X,
                    Y = monitor.Geometry.Y
                };

                Primary = monitor.IsPrimary;
                WorkingArea  = new ConvertedRectangle
                {
                    Bottom = monitor.Workarea.Bottom,
                    Height = monitor.Workarea.Height,
                    Left = monitor.Workarea.Left,
                    Right = monitor.Workarea.Right,
                    Top = monitor.Workarea.Top,
                    Width = monitor.Workarea.Width,
                    X = monitor.Workarea.X,
                    Y = monitor.Workarea.Y
                };

            }
            public double CaptionHeight { get; }
            public IRectangle Bounds { get; }
            public bool Primary { get; }
            public IRectangle WorkingArea { get; }
        }

        class ConvertedRectangle : IRectangle
        {
            /// <summary>
            /// Left empty so the object initializers in ConvertedScreen can set each property.
            /// </summary>
            public ConvertedRectangle()
            {
            }

            /// <summary>
            /// Rectangle here is Gdk.Rectangle through the alias at the top of the file.
            /// </summary>
            public ConvertedRectangle(Rectangle rectangle)
            {
                Bottom = rectangle.Bottom;
                Height = rectangle.Height;
                Left = rectangle.Left;
                Right = rectangle.Right;
                Top = rectangle.Top;
                Width = rectangle.Width;
                X = rectangle.X;
                Y = rectangle.Y;
            }

            public double Bottom { get; set; }
            public double Height { get; set; }
            public double Left { get; set; }
            public double Right { get; set; }
            public double Top { get; set; }
            public double Width { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
        }
    }
}
