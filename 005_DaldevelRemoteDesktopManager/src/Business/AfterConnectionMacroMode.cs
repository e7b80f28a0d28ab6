namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The after connection macro mode values: MacroScript, MacroScriptFile.
    /// </summary>
    public enum AfterConnectionMacroMode
    {
        MacroScript,
        MacroScriptFile
    }
}
