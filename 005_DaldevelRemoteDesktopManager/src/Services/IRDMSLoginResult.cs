/*
 * Read-only login result: user name, password, a remember flag, and canceled and go-offline flags.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }

        string Password { get; }

        bool RememberPassword { get; }

        string UserName { get; }
    }
}
