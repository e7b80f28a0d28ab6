namespace Daldevel.RemoteDesktopManager
{
    public enum OfflineSecurity
    {
        Default,
        NTFSPermission,
        Enhanced,
        Machine,
        UserPassword,
        Password
    }
}
