namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LogConnectionClosedMode
    {
        NormalMode,
        Connection,
        Manual
    }
}
