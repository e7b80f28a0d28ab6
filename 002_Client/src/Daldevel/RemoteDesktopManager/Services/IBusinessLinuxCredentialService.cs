namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The Linux client's credential store as the business layer holds it
    /// (BusinessManager.LinuxCredentialService).
    /// </summary>
    public interface IBusinessLinuxCredentialService
    {
    }
}
