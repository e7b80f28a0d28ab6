namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Held by the business layer as BusinessManager.VariableService.
    /// </summary>
    public interface IBusinessVariableService
    {
    }
}
