namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingFileNameMode
    {
        ConnectionNameWithDate,
        Inherit,
        ConnectionLogID,
        ConnectionName,
        CustomPromptNameOnStart,
        Custom,
        UseTopLevelConnection,
        Default,
        CustomFileName,
        AlwaysPromptName
    }
}
