namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The temporary access mode values: Disabled, Enabled, InheritFromGroup, InheritFromParent.
    /// </summary>
    public enum TemporaryAccessMode
    {
        Disabled,
        Enabled,
        InheritFromGroup,
        InheritFromParent
    }
}
