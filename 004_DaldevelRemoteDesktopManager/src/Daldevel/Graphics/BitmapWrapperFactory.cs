/*
 * Exposes the BitmapWrapper constructors as a service, one Create overload per public constructor,
 * each returning a new wrapper with no caching, so callers can depend on IBitmapWrapperFactory
 * instead of the Gdk-backed class.
 */
namespace Daldevel.Graphics
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Services;
    using System.IO;

    public class BitmapWrapperFactory : IBitmapWrapperFactory, IService
    {
        /// <summary>
        /// Fixed name reported through IService.
        /// </summary>
        public string ServiceName => "BitmapWrapperFactory";

        public IBitmapWrapper Create(string path)
        {
            return new BitmapWrapper(path);
        }

        public IBitmapWrapper Create(byte[] bytes, int size)
        {
            return new BitmapWrapper(bytes, size);
        }

        public IBitmapWrapper Create(Stream stream)
        {
            return new BitmapWrapper(stream);
        }

        public IBitmapWrapper Create(IBitmapWrapper original, int width, int height)
        {
            return new BitmapWrapper(original, width, height);
        }
    }
}
