namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The wayk authentication mode values: WaykDen.
    /// </summary>
    public enum WaykAuthenticationMode
    {
        WaykDen
    }
}
