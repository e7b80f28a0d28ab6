/*
 * Exposes API key and secret strings, and maps a path string to an adjusted path.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDropBoxService : IService
    {
        string ApiKey { get; }
        string AppSecret { get; }
        string FixupPath(string path);
    }
}
