namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingMode
    {
        Disabled,
        Enabled,
        StartPrompt,
        ConfirmOverwritePrompt,
        Inherit,
        Required,
        RequiredAndLog,
        None,
        UseTopLevelConnection,
        // The two modes that ask the user, under the names the recording's file name step uses.
        StaticAndAskUser = ConfirmOverwritePrompt,
        UserDecideStart = StartPrompt,
        Disable = Disabled
    }
}
