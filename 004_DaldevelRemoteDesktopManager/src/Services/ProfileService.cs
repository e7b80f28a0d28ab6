/*
 * Exposes the static ProfileManager through IProfileService. It forwards the enable flags, level
 * checks, debug logging and named start/stop profiling calls, and holds no state of its own.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ProfileService : IProfileService
    {
        public string CLEAR { get; }

        public bool IsEnabled => ProfileManager.IsEnabled;

        public bool IsRemoteEnabled => ProfileManager.IsRemoteEnabled;
        
        public string ServiceName => "ProfileService";

        /// <summary>
        /// No viewer object is offered, so callers get null, and ShowViewer lists the profile times
        /// instead.
        /// </summary>
        public Core.IProfilingViewer Viewer => null;

        public bool IsProfilerLevel(ProfilerLevel level)
        {
            return ProfileManager.IsProfilerLevel(level);
        }

        public void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Debug)
        {
            ProfileManager.LogDebug(text, level);
        }

        public void ShowProfileTime(string name)
        {
            ProfileManager.ShowProfileTime(name);
        }

        public void ShowProfiles()
        {
            ProfileManager.ShowProfiles();
        }

        /// <summary>
        /// The profiler's viewer is the list of profile times.
        /// </summary>
        public void ShowViewer()
        {
            ProfileManager.ShowProfiles();
        }

        public void StartProfile(string name)
        {
            ProfileManager.StartProfile(name);
        }

        public void StartProfileLine(string name)
        {
            ProfileManager.StartProfileLine(name);
        }

        public void StopProfile(string name, bool debugOnly)
        {
            // debugOnly is passed straight through, and ProfileManager decides its effect.
            ProfileManager.StopProfile(name, debugOnly);
        }

        public void StopProfileLine(string name)
        {
            ProfileManager.StopProfileLine(name);
        }
    }
}
