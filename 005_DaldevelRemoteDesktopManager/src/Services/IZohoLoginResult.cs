/*
 * Read-only Zoho login result holding a Cancel flag and a password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IZohoLoginResult
    {
        bool Cancel { get; }
        string Password { get; }
    }
}
