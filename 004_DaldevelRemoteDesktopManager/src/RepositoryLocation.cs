namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the vault (repository) is chosen.
    /// </summary>
    public enum RepositoryLocation
    {
        Remote,
        UseRepository
    }
}
