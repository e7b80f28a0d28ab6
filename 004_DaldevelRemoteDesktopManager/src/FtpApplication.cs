namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The FTP client application.
    /// </summary>
    public enum FtpApplication
    {
        None,
        FileZilla,
        LinkerPuttyCLI,
        WinSCP
    }
}
