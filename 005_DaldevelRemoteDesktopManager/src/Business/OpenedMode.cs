namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OpenedMode
    {
        Embedded
    }
}
