/*
 * A service that builds bitmap wrappers from a file path, or from bytes with a size.
 */
using Daldevel.RemoteDesktopManager.Services;

namespace Core.Graphics
{
    public interface IBitmapWrapperFactory : IService
    {
        IBitmapWrapper Create(string path);
        IBitmapWrapper Create(byte[] bytes, int size);
    }
}
