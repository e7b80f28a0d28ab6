namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UserHasAccessMode
    {
        Rdm,
        Web,
        WebLogin,
        Launcher
    }
}
