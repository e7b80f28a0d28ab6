namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The state of the browser extension.
    /// </summary>
    public enum ExtensionStatus
    {
        Installed,
        NeedUpdate,
        NotInstalled
    }
}
