namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VPNCloseMode
    {
        OnApplicationClose,
        AlwaysPrompt,
        CloseIfNotInUse,
        VPN,
        AfterSync,
        AfterSyncConfirmation,
        AliveWithSession,
        Disconnect
    }
}
