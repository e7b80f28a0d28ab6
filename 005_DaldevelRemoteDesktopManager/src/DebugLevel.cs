namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The debug level values: Connection, DataSource, Debug, DetailsProfiling, ....
    /// </summary>
    public enum DebugLevel
    {
        Connection,
        DataSource,
        Debug,
        DetailsProfiling,
        Developer,
        Error,
        Full,
        HttpLinker,
        Info,
        Level1,
        Level3,
        Macro,
        Minimal,
        Network,
        Normal,
        Profiler,
        SecuritySignatureVerification,
        Severe,
        Streaming,
        System,
        Threading,
        Trace,
        User,
        VaultDebug,
        Verbose,
        VerboseCache,
        Warning
    }
}
