namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an entry event does.
    /// </summary>
    public enum ConnectionEventType
    {
        Undefined,
        ShellCommand,
        ScriptFile,
        PromptMessage,
        MacroScript,
        CopyToClipboard
    }
}
