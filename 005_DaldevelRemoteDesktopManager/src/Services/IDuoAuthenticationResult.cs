/*
 * A read-only authentication outcome with Canceled and IsAllowed flags, a passcode string and an
 * RDMSLoginInfo.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDuoAuthenticationResult
    {
        bool Canceled { get; }
        bool IsAllowed { get; }
        RDMSLoginInfo LoginInfo { get; }
        string Passcode { get; }
    }
}
