namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The PowerShell execution policy.
    /// </summary>
    public enum PowerShellExecutionMode
    {
        RemoteSigned
    }
}
