namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How PowerShell runs.
    /// </summary>
    public enum PowerShellMode
    {
        Normal
    }
}
