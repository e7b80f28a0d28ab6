/*
 * Base contract extended by most service interfaces here; it requires only a read-only ServiceName
 * string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IService
    {
        string ServiceName { get; }
    }
}
