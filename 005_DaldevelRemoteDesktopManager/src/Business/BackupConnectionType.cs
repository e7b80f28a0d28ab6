namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The backup connection type values: Default, PersonalFolder, TemporaryFolder, None, ....
    /// </summary>
    public enum BackupConnectionType
    {
        Default,
        PersonalFolder,
        TemporaryFolder,
        None,
        Legacy,
        File,
        Online,
        Html
    }
}
