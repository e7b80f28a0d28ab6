namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether an entry opens through a jump host: none, the one inherited from its folder, or a chosen entry.
    /// </summary>
    public enum JumpType
    {
        None,
        InheritedJump,
        ExistingJump
    }
}
