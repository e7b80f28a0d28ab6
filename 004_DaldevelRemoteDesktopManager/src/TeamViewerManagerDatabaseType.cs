namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The TeamViewer Manager database.
    /// </summary>
    public enum TeamViewerManagerDatabaseType
    {
        MsSQL
    }
}
