namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether a dropped VPN connects again: never, always, or after asking.
    /// </summary>
    public enum VPNReconnectMode
    {
        Never,
        Always,
        Prompt
    }
}
