/*
 * Read-only login result: email, password, a canceled flag and an automatic sign-in flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOLoginResult
    {
        bool AutomaticSignIn { get; }

        bool Canceled { get; }

        string Email { get; }

        string Password { get; }
    }
}
