namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The 1Password web host: the account's default region, or a URL of its own (the settings
    /// page names it CustomWeb, the resolver CustomUrl, the browse UrlIntegration).
    /// </summary>
    public enum OnePasswordWebHostMode
    {
        CustomUrl,
        DefaultAccountRegion,
        CustomWeb = CustomUrl,
        UrlIntegration = CustomUrl
    }
}
