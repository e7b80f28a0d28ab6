namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Held by the business layer as BusinessManager.SupportService.
    /// </summary>
    public interface IBusinessSupportService
    {
    }
}
