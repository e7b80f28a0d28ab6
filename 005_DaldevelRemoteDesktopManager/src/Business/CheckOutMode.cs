namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The check out mode values: AutoCheckIn, AutoIn, Automatic, Disable, ....
    /// </summary>
    public enum CheckOutMode
    {
        AutoCheckIn,
        AutoIn,
        Automatic,
        Disable,
        DropClipboard,
        Inherit,
        InheritFromParent,
        Manual,
        ManualWithAdminApproval,
        None,
        Recommended
    }
}
