/*
 * A service whose single method creates an IImage without arguments.
 */
using Daldevel.RemoteDesktopManager.Services;

namespace Core.Graphics
{
    public interface IImageFactory : IService
    {
        IImage Create();
    }
}
