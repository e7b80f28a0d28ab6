/*
 * Extension method that copies a rectangle of a Cairo image surface into a GdkPixbuf. It calls the
 * native GDK 3 function directly through P/Invoke on the surface handle.
 */
using System;
using System.Runtime.InteropServices;
using Cairo;
using Gdk;

namespace Client.Utils
{
    public static class ImageSurfaceUtils
    {
        
        [DllImport("libgdk-3.so.0")]
        static extern IntPtr gdk_pixbuf_get_from_surface(IntPtr surface, int x, int y, int width, int height);
        
        public static Pixbuf ToPixbuf(this ImageSurface surface, int x, int y, int width, int height)
        {
            return new Pixbuf(gdk_pixbuf_get_from_surface(surface.Handle, x, y, width, height));
        }
    }
}
