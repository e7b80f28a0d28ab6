/*
 * Service contract that stores, reads and removes a refresh token per username, and provides an
 * IDaldevelAuthenticationBrowser.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.IdentityModel;

    public interface ILucidService : IService
    {
        void AddRefreshToken(string username, string refreshToken);

        IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow();

        string GetRefreshToken(string username);

        void RemoveRefreshToken(string username);
    }
}
