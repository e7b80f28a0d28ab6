namespace Daldevel.RemoteDesktopManager
{
    public enum LogMessageCategory
    {
        DataSource,
        Error,
        Action
    }
}
