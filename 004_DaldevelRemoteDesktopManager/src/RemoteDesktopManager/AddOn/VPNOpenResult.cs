namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The result of opening a VPN through an add-on.
    /// </summary>
    public class VPNOpenResult
    {
    }
}
