namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The operating systems offered for an entry's asset information; any other name can still
    /// be typed by hand.
    /// </summary>
    public static class OSManager
    {
        public static readonly string[] OSList =
        {
            "Windows",
            "Windows Server",
            "Linux",
            "macOS",
            "FreeBSD",
            "Unix",
            "Android",
            "iOS",
            "Chrome OS",
            "Network Device"
        };
    }
}
