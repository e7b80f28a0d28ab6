namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionViewMode
    {
        Favorite,
        PrivateVault,
        Credentials,
        Personal = PrivateVault
    }
}
