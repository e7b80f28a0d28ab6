/*
 * Keeps one time offset per Guid key, shared by all callers under a single lock. The first
 * SetTimeOffset call subscribes to SystemEvents.TimeChanged. After that, every system clock change
 * clears all stored offsets, so callers must expect null and set their offsets again.
 */
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.Win32;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SystemEventsManager
    {
        private static readonly Dictionary<Guid, TimeSpan> timeOffset = new Dictionary<Guid, TimeSpan>();

        private static readonly object timeOffsetLock = new object();

        private static bool needTimeChangedRegistration = true;

        public static TimeSpan? GetTimeOffset(Guid key)
        {
            lock (timeOffsetLock)
            {
                // A key that was never set, or was cleared by a clock change, gives null.
                return timeOffset.ContainsKey(key) ? timeOffset[key] : null;
            }
        }

        public static void SetTimeOffset(Guid key, TimeSpan offset)
        {
            if (needTimeChangedRegistration)
            {
                SystemEvents.TimeChanged += SystemEvents_TimeChanged;
                needTimeChangedRegistration = false;
            }
            lock (timeOffsetLock)
            {
                // Adds a new key or replaces an existing key's offset.
                if (!timeOffset.ContainsKey(key))
                    timeOffset.Add(key, offset);

                timeOffset[key] = offset;
            }
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            lock (timeOffsetLock)
            {
                timeOffset.Clear();
            }
        }
    }
}
