/*
 * Read-only two-factor login result: canceled, go-offline and two-factor flags plus a validation
 * code.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMS2FLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }

        bool IsTwoFactor { get; }

        string ValidationCode { get; }
    }
}
