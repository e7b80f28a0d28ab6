namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of script run in a terminal session, as the session log names it.
    /// </summary>
    public enum TerminalScriptType
    {
        Default = 0
    }
}
