/*
 * Image helpers over IImage: dimensions through out parameters, decoding from a byte array, base64
 * encoding in a given System.Drawing ImageFormat, and resizing to a new width and height.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Drawing.Imaging;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImageUtilsService : IService
    {
        void GetImageDimensions(IImage image, out int width, out int height);
        IImage GetImageFromBytes(byte[] bytes);
        string ImageToBase64(IImage image, ImageFormat format);
        IImage ResizeImage(IImage srcImage, int newWidth, int newHeight);
    }
}
