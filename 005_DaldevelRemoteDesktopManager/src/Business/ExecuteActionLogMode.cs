namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ExecuteActionLogMode
    {
        SilentError,
        Debug
    }
}
