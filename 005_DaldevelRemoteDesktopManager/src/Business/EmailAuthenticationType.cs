namespace Daldevel.RemoteDesktopManager.Business
{
    public enum EmailAuthenticationType
    {
        Default
    }
}
