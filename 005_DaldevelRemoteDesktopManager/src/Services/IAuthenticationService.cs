/*
 * Checks a user name and password pair and reports the outcome as a bool.
 */
using Client;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAuthenticationService : IService
    {
        bool AuthenticateUser(string user, string password);
    }
}
