namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Backspace sends in a PuTTY session.
    /// </summary>
    public enum TelnetBackspaceSequence
    {
        Control,
        ControlH,
        Delete
    }
}
