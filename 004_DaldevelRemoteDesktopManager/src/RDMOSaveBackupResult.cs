namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of saving a backup online.
    /// </summary>
    public enum RDMOSaveBackupResult
    {
        Error,
        NoResult,
        Success
    }
}
