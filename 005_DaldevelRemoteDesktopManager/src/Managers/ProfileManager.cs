/*
 * Exposes profiling flags and debug logging from ProfileService through static members. LogDebug
 * defaults its level to ProfilerLevel.One, so LogDebug(text) always forwards that level, and
 * IsProfilerLevel can test a level before building costly text.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ProfileManager
    {
        internal static string CLEAR
        {
            get
            {
                return ProfileService.CLEAR;
            }
        }

        internal static bool IsEnabled
        {
            get
            {
                return ProfileService.IsEnabled;
            }
        }

        internal static bool IsRemoteEnabled
        {
            get
            {
                return ProfileService.IsRemoteEnabled;
            }
        }

        internal static bool IsProfilerLevel(ProfilerLevel level)
        {
            return ProfileService.IsProfilerLevel(level);
        }
        
        internal static void LogDebug(string text, ProfilerLevel level = ProfilerLevel.One)
        {
            ProfileService.LogDebug(text, level);
        }
    }
}
