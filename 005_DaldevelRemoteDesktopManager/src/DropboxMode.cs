namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a Dropbox data source keeps its file: Offline (the settings view's LocalPath) in the
    /// local Dropbox folder, Online (the view's Personal) in the account that its token opens.
    /// </summary>
    public enum DropboxMode
    {
        Offline,
        Online,
        None,
        LocalPath = Offline,
        Personal = Online
    }
}
