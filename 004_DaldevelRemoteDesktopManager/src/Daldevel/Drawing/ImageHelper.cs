using System.Text;

namespace Daldevel.Drawing
{
    /// <summary>
    /// Renders images through GdkPixbuf (SVG needs the librsvg pixbuf loader).
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// The SVG drawn at size by size pixels.
        /// </summary>
        public static Image CreateImageFromSVGContent(string svgContent, int size)
        {
            using (var loader = new Gdk.PixbufLoader(Encoding.UTF8.GetBytes(svgContent), size, size))
            {
                return (Image)loader.Pixbuf;
            }
        }
    }
}
