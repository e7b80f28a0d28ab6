/*
 * Wraps a Gdk Pixbuf behind the image interfaces, loading it from a file, a stream, a byte array
 * or a corner region of another wrapper. A missing file leaves NativeImage null, and Width,
 * Height, Copy and Dispose all tolerate that state.
 */
namespace Daldevel.Graphics
{
    using Core.Graphics;
    using Gdk;
    using Daldevel.RemoteDesktopManager.Services;
    using System.IO;
    using Daldevel.RemoteDesktopManager.Managers;

    public class BitmapWrapper : IBitmapWrapper, INativeImage
    {
        public string ImageName { get; set; } = string.Empty;

        public BitmapWrapper(string path)
        {
            // Missing file: no exception; NativeImage stays null and ImageName stays empty, so
            // Width and Height report 0.
            if (!File.Exists(path))
                return;

            this.NativeImage = new Pixbuf(path);
            this.ImageName = Path.GetFileNameWithoutExtension(path);
        }

        public BitmapWrapper(Stream stream)
        {
            this.NativeImage = new Pixbuf(stream);
        }

        public BitmapWrapper(byte[] bytes, int size)
        {
            this.NativeImage = (Pixbuf)ImageManager.GetImageFromImageBytes(bytes, size);
        }

        public BitmapWrapper(IBitmapWrapper original, int width, int height)
        {
            // Takes the width-by-height region starting at the original's top-left corner (0,0);
            // the image is cut, not scaled.
            this.NativeImage = new Pixbuf(original.ToPixbuf(), 0, 0, width, height);
        }

        private BitmapWrapper(Pixbuf nativeImage, string imageName)
        {
            this.NativeImage = nativeImage;
            this.ImageName = imageName;
        }

        public int Height => this.NativeImage?.Height ?? 0;

        public Pixbuf NativeImage { get; }

        public int Width => this.NativeImage?.Width ?? 0;

        public IImage Copy()
        {
            // Carries the name over; a null NativeImage copies to another empty wrapper.
            return new BitmapWrapper(this.NativeImage?.Copy(), this.ImageName);
        }

        public virtual void Dispose()
        {
            this.NativeImage?.Dispose();
        }
    }
}
