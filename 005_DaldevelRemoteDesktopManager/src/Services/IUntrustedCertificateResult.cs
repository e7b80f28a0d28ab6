/*
 * Read-only Canceled and AlwaysTrust flags reporting how an untrusted certificate was handled.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUntrustedCertificateResult
    {
        bool Canceled { get; }
        bool AlwaysTrust { get; }
    }
}
