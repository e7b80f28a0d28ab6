namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessApplicationService
    {
        bool IsInternetConnected { get; }
    }
}
