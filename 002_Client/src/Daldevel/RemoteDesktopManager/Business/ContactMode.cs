namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ContactMode
    {
        ExistingContact
    }
}
