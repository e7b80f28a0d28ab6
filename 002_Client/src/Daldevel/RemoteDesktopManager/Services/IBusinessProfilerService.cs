namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessProfilerService
    {
        void LogDebug(string text, ProfilerLevel level);
    }
}
