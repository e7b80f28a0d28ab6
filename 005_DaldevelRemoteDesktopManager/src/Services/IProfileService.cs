/*
 * Service contract for timing and debug output: profiles and profile lines are started and stopped
 * by name, times and profiles can be shown, and a viewer is exposed along with enabled flags.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Core;

    public interface IProfileService : IService
    {
        string CLEAR { get; }

        bool IsEnabled { get; }

        bool IsRemoteEnabled { get; }

        IProfilingViewer Viewer { get; }

        bool IsProfilerLevel(ProfilerLevel level);

        /// <summary>
        /// When omitted, level defaults to ProfilerLevel.Default.
        /// </summary>
        void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Default);

        void ShowProfileTime(string name);

        void ShowProfiles();

        void ShowViewer();

        void StartProfile(string name);

        void StartProfileLine(string name);

        /// <summary>
        /// Unlike the other calls here, StopProfile also requires a debugOnly flag.
        /// </summary>
        void StopProfile(string name, bool debugOnly);

        void StopProfileLine(string name);
    }
}
