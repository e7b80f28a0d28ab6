/*
 * Read-only login result: a canceled flag, an email and a password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IS3LoginResult
    {
        bool Canceled { get; }

        string Email { get; }

        string Password { get; }
    }
}
