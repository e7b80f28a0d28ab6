namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The check out mode values: Inherit (an entry's default), Automatic, Disable, ....
    /// </summary>
    public enum CheckOutMode
    {
        Inherit,
        Automatic,
        Disable,
        DropClipboard,
        InheritFromParent,
        Manual,
        ManualWithAdminApproval,
        Recommended,
        AutoCheckIn = Automatic,
        AutoIn = Automatic,
        None = Disable
    }
}
