namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a terminal entry writes its log: the default log folder, or the path given on the entry.
    /// </summary>
    public enum TerminalLogPathType
    {
        Default,
        ManualPath
    }
}
