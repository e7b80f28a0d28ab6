/*
 * Read-only result of an offline password prompt: canceled and cleared flags plus the password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOfflinePasswordResult
    {
        bool Canceled { get; }

        bool Cleared { get; }

        string Password { get; }
    }
}
