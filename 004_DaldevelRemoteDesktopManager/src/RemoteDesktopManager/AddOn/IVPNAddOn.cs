namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that opens and closes a VPN from the entry's properties string.
    /// </summary>
    public interface IVPNAddOn : IAddOn
    {
        bool Close(string vpnName, string properties);

        VPNOpenResult Open(string properties);
    }
}
