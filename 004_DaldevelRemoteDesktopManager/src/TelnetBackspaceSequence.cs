namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Backspace sends in a PuTTY session.
    /// </summary>
    public enum TelnetBackspaceSequence
    {
        ControlH,
        Delete,
        Control = ControlH
    }
}
