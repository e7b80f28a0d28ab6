/*
 * Timing helpers that record Environment.TickCount milliseconds in two static hashtables and
 * report results through UIService messages. Every timing method does nothing unless the profiler
 * debug level is on. StartProfile and StopProfile turn one entry in profiles from a start tick
 * into an elapsed time. StartProfileLine and StopProfileLine keep their start ticks in
 * lineProfiles and add each elapsed span to a running total in profiles. The three enablement
 * properties always return false, and LogDebug has an empty body.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ProfileManager
    {
        /// <summary>
        /// Get if the profiler script is enabled
        /// </summary>
        public static bool IsRemoteEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Get if the profiler script is enabled and enumerator is started
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Should be displayed
        /// </summary>
        public static bool Visible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Check if a level if at or below the log level
        /// </summary>
        /// <param name="level">The level to check</param>
        /// <returns>True if the the level is at or below the log level</returns>
        public static bool IsProfilerLevel(ProfilerLevel level)
        {
            return OptionManager.Options.IsProfilerLevel(level);
        }

        public static void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Normal)
        {
        }

        /// <summary>
        /// Holds the start ticks from StartProfileLine, keyed by name, until StopProfileLine reads
        /// them.
        /// </summary>
        private static readonly Hashtable lineProfiles = new Hashtable();
        /// <summary>
        /// After StartProfile, each name maps to a start tick. After a stop, it maps to an elapsed
        /// or accumulated millisecond count.
        /// </summary>
        private static readonly Hashtable profiles = new Hashtable();

        /// <summary>
        /// Show profile time
        /// </summary>
        /// <param name="name">The name of the profile</param>
        public static void ShowProfileTime(string name)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            // The stored tick is subtracted from now, so the message is meaningful between
            // StartProfile and StopProfile. An unknown name unboxes null and throws.
            var time = (int)profiles[name];

            UIService.ShowMessage(name + ": " + (Environment.TickCount - time) + " ms");
        }

        public static void ShowProfiles()
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            var sb = new StringBuilder();

            // Entries are listed in Hashtable order, not in the order they were started.
            foreach (DictionaryEntry profile in profiles)
            {
                var name = profile.Key.ToString();
                var time = (int)profiles[name];

                sb.AppendLine(name + ": " + time + " ms");
            }

            UIService.ShowMessage(sb.ToString());
        }

        public static void StartProfile(string name)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            // Restarting an existing name overwrites its value, discarding any elapsed time stored
            // there.
            if (profiles.Contains(name))
            {
                profiles[name] = Environment.TickCount;
            }
            else
            {
                profiles.Add(name, Environment.TickCount);
            }
        }

        public static void StartProfileLine(string name)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            if (lineProfiles.Contains(name))
            {
                lineProfiles[name] = Environment.TickCount;
            }
            else
            {
                lineProfiles.Add(name, Environment.TickCount);
            }
        }

        public static void StopProfile(string name, bool debugOnly)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            var time = (int)profiles[name];
            // The start tick is replaced with the span: a profile started at 5000 and stopped at
            // 5320 stores 320.
            profiles[name] = Environment.TickCount - time;
        }

        public static void StopProfileLine(string name)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Profiler))
            {
                return;
            }

            var time = (int)lineProfiles[name];
            var sum = 0;

            if (profiles.ContainsKey(name))
            {
                sum = (int)profiles[name];
            }

            // Spans accumulate across repeated calls: a prior total of 40 plus a span from 1000 to
            // 1250 stores 290.
            profiles[name] = sum + (Environment.TickCount - time);
        }
    }
}
