namespace Daldevel.RemoteDesktopManager
{
    public enum TwoFactorUsageMode
    {
        PrivateVaultForCurrentUser,
        Database,
        Server,
        Login
    }
}
