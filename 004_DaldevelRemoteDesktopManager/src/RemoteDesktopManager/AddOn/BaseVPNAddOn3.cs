namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The current base of the VPN add-ons.
    /// </summary>
    public abstract class BaseVPNAddOn3 : BaseVPNAddOn2
    {
    }
}
