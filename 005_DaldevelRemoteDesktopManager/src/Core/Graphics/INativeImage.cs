using Gdk;

namespace Core.Graphics
{
    /// <summary>
    /// An image that holds a Gdk pixbuf; NativeImage may be null for an image that holds only a name.
    /// </summary>
    public interface INativeImage
    {
        Pixbuf NativeImage { get; }
    }
}
