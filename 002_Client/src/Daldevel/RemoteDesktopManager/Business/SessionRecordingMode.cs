namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingMode
    {
        Disabled,
        StaticAndAskUser,
        UserDecideStart,
        Enabled,
        StartPrompt,
        ConfirmOverwritePrompt,
        Inherit,
        Required,
        RequiredAndLog,
        None,
        UseTopLevelConnection,
        Disable
    }
}
