namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The outside tool an external tools entry (ConnectionType.PuttyTool) starts.
    /// </summary>
    public enum ExternalToolsSubMode
    {
        Putty
    }
}
