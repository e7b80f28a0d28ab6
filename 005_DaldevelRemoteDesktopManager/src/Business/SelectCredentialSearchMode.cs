namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SelectCredentialSearchMode
    {
        Comprehensive
    }
}
