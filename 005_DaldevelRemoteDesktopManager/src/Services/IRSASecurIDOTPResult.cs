/*
 * Read-only prompt result: a canceled flag and the one-time password string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRSASecurIDOTPResult
    {
        bool Canceled { get; }

        string OTP { get; }
    }
}
