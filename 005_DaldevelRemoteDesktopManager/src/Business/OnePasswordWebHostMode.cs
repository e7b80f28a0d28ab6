namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The one password web host mode values: CustomUrl, CustomWeb, DefaultAccountRegion, UrlIntegration.
    /// </summary>
    public enum OnePasswordWebHostMode
    {
        CustomUrl,
        CustomWeb,
        DefaultAccountRegion,
        UrlIntegration
    }
}
