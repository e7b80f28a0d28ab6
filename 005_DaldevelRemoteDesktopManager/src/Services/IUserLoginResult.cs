/*
 * Read-only login outcome: a Cancel flag plus domain, user name and password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserLoginResult
    {
        bool Cancel { get; }
        string Domain { get; }
        string Password { get; }
        string UserName { get; }
    }
}
