namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Held by the business layer as BusinessManager.SecurityService.
    /// </summary>
    public interface IBusinessSecurityService
    {
    }
}
