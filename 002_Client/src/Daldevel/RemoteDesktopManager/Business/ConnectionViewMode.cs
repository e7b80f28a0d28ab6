namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionViewMode
    {
        Favorite = 1,
        PrivateVault,
        Credentials,
        Personal = PrivateVault
    }
}
