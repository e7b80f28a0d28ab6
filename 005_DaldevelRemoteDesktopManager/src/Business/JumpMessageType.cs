namespace Daldevel.RemoteDesktopManager.Business
{
    public enum JumpMessageType
    {
        None,
        Test,
        Focus,
        ReleaseToken,
        Carbonite,
        Log,
        QuickScript
    }
}
