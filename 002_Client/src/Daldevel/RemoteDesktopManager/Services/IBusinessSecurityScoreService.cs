namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Held by the business layer as BusinessManager.SecurityScoreService.
    /// </summary>
    public interface IBusinessSecurityScoreService
    {
    }
}
