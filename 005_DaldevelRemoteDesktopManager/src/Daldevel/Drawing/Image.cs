using System;
using Core.Graphics;
using Gdk;

namespace Daldevel.Drawing
{
    /// <summary>
    /// The program's image: a Gdk pixbuf with a name. It converts to and from Pixbuf, so that the
    /// business code can hand its images to the widgets as they are.
    /// </summary>
    public class Image : IImage, INativeImage, IDisposable
    {
        public Image()
        {
        }

        public Image(Pixbuf pixbuf, string imageName = "")
        {
            NativeImage = pixbuf;
            ImageName = imageName ?? string.Empty;
        }

        public int Height => NativeImage?.Height ?? 0;

        public string ImageName { get; set; } = string.Empty;

        public Pixbuf NativeImage { get; private set; }

        public int Width => NativeImage?.Width ?? 0;

        /// <summary>
        /// Gives the image itself when it is already an Image; other images are wrapped around their
        /// pixbuf and keep their name. Null gives null.
        /// </summary>
        public static Image FromIImage(IImage image)
        {
            if (image == null)
            {
                return null;
            }

            if (image is Image result)
            {
                return result;
            }

            return new Image((image as INativeImage)?.NativeImage, image.ImageName);
        }

        public IImage Copy()
        {
            return new Image(NativeImage?.Copy(), ImageName);
        }

        public void Dispose()
        {
            NativeImage?.Dispose();
        }

        public static implicit operator Pixbuf(Image image)
        {
            return image?.NativeImage;
        }

        public static explicit operator Image(Pixbuf pixbuf)
        {
            return pixbuf == null ? null : new Image(pixbuf);
        }
    }
}
