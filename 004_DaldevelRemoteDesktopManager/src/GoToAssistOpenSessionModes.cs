namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a GoToAssist session opens.
    /// </summary>
    public enum GoToAssistOpenSessionModes
    {
        UnAttendedSession
    }
}
