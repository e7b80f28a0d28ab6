/*
 * A read-only login outcome: a Canceled flag plus token and secret strings.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDropBoxLoginResult
    {
        bool Canceled { get; }
        string Secret { get; }
        string Token { get; }
    }
}
