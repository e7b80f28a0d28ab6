namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which font a terminal uses: the default one, the entry's setting or its own.
    /// </summary>
    public enum TerminalFontMode
    {
        Default,
        UseConnectionSetting,
        Custom
    }
}
