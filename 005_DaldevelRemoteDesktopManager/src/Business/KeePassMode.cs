namespace Daldevel.RemoteDesktopManager.Business
{
    public enum KeePassMode
    {
        KeePass
    }
}
