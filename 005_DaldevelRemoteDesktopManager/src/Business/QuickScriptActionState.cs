namespace Daldevel.RemoteDesktopManager.Business
{
    public enum QuickScriptActionState
    {
        NothingSelected,
        FolderSelected
    }
}
