namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessOptionService
    {
        int NotificationExpiringDays { get; }
        bool IsProfilerLevel(ProfilerLevel level);
    }
}
