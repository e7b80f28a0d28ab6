namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The dropbox mode values: Offline, Online, None, LocalPath, ....
    /// </summary>
    public enum DropboxMode
    {
        Offline,
        Online,
        None,
        LocalPath,
        Personal
    }
}
