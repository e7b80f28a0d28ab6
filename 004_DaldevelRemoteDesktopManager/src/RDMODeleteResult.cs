namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of deleting online.
    /// </summary>
    public enum RDMODeleteResult
    {
        Success,
        Error
    }
}
