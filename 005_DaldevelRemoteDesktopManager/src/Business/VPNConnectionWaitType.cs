namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What is waited for after a VPN connects: a delay, one valid connection, or the adapter and processes being ready.
    /// </summary>
    public enum VPNConnectionWaitType
    {
        Delay,
        OneValidConnection,
        WaitAdapterProcessAreReady
    }
}
