namespace Daldevel.RemoteDesktopManager
{
    public enum LocalLogType
    {
        Error,
        SilentError,
        Information,
        Normal,
        Info,
        Silent
    }
}
