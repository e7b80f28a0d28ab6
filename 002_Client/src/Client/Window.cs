/*
 * Wraps a native Gdk window so code that uses IWindow can carry it.
 */
using Core;
using Gdk;

namespace Client
{
    public class Window : IWindow
    {
        public Window(Gdk.Window window)
        {
            this.NativeWindow = window;
        }

        public Gdk.Window NativeWindow { get; }
    }
}
