using System;
using System.Drawing.Imaging;
using Core.Graphics;
using Gdk;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Encodes the image's pixels in the given format (PNG for a format Gdk does not write).
        /// An image without pixels gives an empty string.
        /// </summary>
        public static string ImageToBase64(IImage image, ImageFormat format)
        {
            Pixbuf pixbuf = (image as INativeImage)?.NativeImage;
            if (pixbuf == null)
            {
                return string.Empty;
            }

            string type = "png";
            if (format != null)
            {
                if (format.Equals(ImageFormat.Jpeg))
                {
                    type = "jpeg";
                }
                else if (format.Equals(ImageFormat.Bmp))
                {
                    type = "bmp";
                }
                else if (format.Equals(ImageFormat.Icon))
                {
                    type = "ico";
                }
            }

            return Convert.ToBase64String(pixbuf.SaveToBuffer(type));
        }

        /// <summary>
        /// Scales the image to the given size; the result is a new image and the source is left as
        /// it is. Null gives null.
        /// </summary>
        public static Image ResizeImage(this Image image, int width, int height)
        {
            Pixbuf pixbuf = image?.NativeImage;
            if (pixbuf == null)
            {
                return image;
            }

            return new Image(pixbuf.ScaleSimple(width, height, InterpType.Bilinear), image.ImageName);
        }
    }
}
