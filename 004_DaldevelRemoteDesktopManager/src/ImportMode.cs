namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether entries come from an import or a paste.
    /// </summary>
    public enum ImportMode
    {
        Import,
        Paste
    }
}
