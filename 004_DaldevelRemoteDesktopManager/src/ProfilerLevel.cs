namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Level (and area) of a profiler or debug log message.
    /// </summary>
    public enum ProfilerLevel
    {
        Default,
        Api,
        ApiPublic,
        Application,
        Debug,
        Details,
        Error2,
        Error4,
        FullDebug,
        Info,
        Instruction,
        Light,
        Normal,
        OfflineManager,
        One,
        Performance,
        Remote,
        Security,
        SecurityRoleManager,
        Source,
        Sql,
        Threading,
        VerySlow
    }
}
