/*
 * A settable authentication outcome: a Success flag and a refresh token string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IGoogleDriveAuthenticationResult
    {
        string RefreshToken { get; set; }
        bool Success { get; set; }
    }
}
