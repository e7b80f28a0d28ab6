/*
 * Implements image helpers over Gdk Pixbuf. Bytes are decoded into a Pixbuf that is cast to an
 * image, and dimensions are read from the native Pixbuf. Base64 conversion and resizing are handed
 * to ImageUtils.
 */
using System.Drawing.Imaging;
using Core.Graphics;
using Daldevel.Graphics;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using IImage = Core.Graphics.IImage;

namespace Client
{
    public class ImageUtilsService : IImageUtilsService
    {
        public string ServiceName => nameof(ImageUtilsService);

        public void GetImageDimensions(IImage image, out int width, out int height)
        {
            // A null image, or one with no native Pixbuf, reports 0 by 0 instead of throwing.
            Pixbuf pixbuf = (image as INativeImage)?.NativeImage;
            width = pixbuf?.Width ?? 0;
            height = pixbuf?.Height ?? 0;
        }

        public IImage GetImageFromBytes(byte[] bytes)
        {
            return (Daldevel.Drawing.Image)new Pixbuf(bytes);
        }

        public string ImageToBase64(IImage image, ImageFormat format)
        {
            return ImageUtils.ImageToBase64(image, format);
        }

        public IImage ResizeImage(IImage srcImage, int newWidth, int newHeight)
        {
            return ImageUtils.ResizeImage((Daldevel.Drawing.Image)srcImage.ToPixbuf(), newWidth, newHeight);
        }
    }
}
