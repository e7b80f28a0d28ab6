namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The client's certificate lookups as the business layer holds them
    /// (BusinessManager.CertificateService).
    /// </summary>
    public interface IBusinessCertificateService
    {
    }
}
