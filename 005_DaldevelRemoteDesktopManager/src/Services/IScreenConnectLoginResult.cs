/*
 * Read-only login result: a canceled flag, username, password and one-time password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IScreenConnectLoginResult
    {
        bool Canceled { get; }

        string OneTimePassword { get; }

        string Password { get; }

        string Username { get; }
    }
}
