namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The terminal log overwrite mode values: Ask, None, Overwrite.
    /// </summary>
    public enum TerminalLogOverwriteMode
    {
        Ask,
        None,
        Overwrite
    }
}
