using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Level (and area) of a profiler or debug log message. Each is its own bit: the option
    /// ProfilerLevel holds the levels logged (Option.IsProfilerLevel).
    /// </summary>
    [Flags]
    public enum ProfilerLevel
    {
        Normal = 1,
        Api = 1 << 1,
        ApiPublic = 1 << 2,
        Application = 1 << 3,
        Debug = 1 << 4,
        Details = 1 << 5,
        Error2 = 1 << 6,
        Error4 = 1 << 7,
        FullDebug = 1 << 8,
        Info = 1 << 9,
        Instruction = 1 << 10,
        Light = 1 << 11,
        OfflineManager = 1 << 12,
        One = 1 << 13,
        Performance = 1 << 14,
        Remote = 1 << 15,
        Security = 1 << 16,
        SecurityRoleManager = 1 << 17,
        Source = 1 << 18,
        Sql = 1 << 19,
        Threading = 1 << 20,
        VerySlow = 1 << 21,

        // The level logged when nothing else is asked for.
        Default = Normal
    }
}
