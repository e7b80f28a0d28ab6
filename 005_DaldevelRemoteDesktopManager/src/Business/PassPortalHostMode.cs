namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The pass portal host mode values: Endpoint, Url.
    /// </summary>
    public enum PassPortalHostMode
    {
        Endpoint,
        Url
    }
}
