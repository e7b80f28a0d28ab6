namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The allow offline values: Inherit, InheritFromParent, No, Recommended, ....
    /// </summary>
    public enum AllowOffline
    {
        Inherit,
        InheritFromParent,
        No,
        Recommended,
        Yes
    }
}
