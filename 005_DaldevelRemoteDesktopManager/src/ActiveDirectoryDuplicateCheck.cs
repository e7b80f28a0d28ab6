namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a synchronizer finds an entry that already exists: anywhere, or only in the same sub folder.
    /// </summary>
    public enum ActiveDirectoryDuplicateCheck
    {
        Default,
        RestrictToSameSubFolder
    }
}
