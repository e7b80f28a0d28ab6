/*
 * Read-only result whose only member is an access token string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAuthenticationResult
    {
        string AccessToken { get; }
    }
}
