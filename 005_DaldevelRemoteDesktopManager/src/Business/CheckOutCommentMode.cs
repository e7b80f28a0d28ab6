namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The check out comment mode values: Disable, Enable, Inherit, InheritFromParent, ....
    /// </summary>
    public enum CheckOutCommentMode
    {
        Disable,
        Enable,
        Inherit,
        InheritFromParent,
        Optional
    }
}
