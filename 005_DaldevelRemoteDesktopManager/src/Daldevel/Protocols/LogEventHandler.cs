namespace Daldevel.Protocols
{
    public delegate void LogEventHandler(object sender, LogType type, string message);
}
