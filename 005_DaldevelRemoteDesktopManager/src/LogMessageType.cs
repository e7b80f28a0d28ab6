namespace Daldevel.RemoteDesktopManager
{
    public enum LogMessageType
    {
        Error,
        Warning
    }
}
