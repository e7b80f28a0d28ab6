namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The client's opened sessions as the business layer holds them
    /// (BusinessManager.OpenedConnectionService).
    /// </summary>
    public interface IBusinessOpenedConnectionService
    {
    }
}
