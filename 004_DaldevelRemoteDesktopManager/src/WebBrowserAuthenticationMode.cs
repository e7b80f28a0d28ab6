namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the embedded browser signs in to a web entry.
    /// </summary>
    public enum WebBrowserAuthenticationMode
    {
        AutoFillBrowser,
        AutoFillCustom,
        AutoFillExtension,
        HTTPBasicAuthentication,

        // Other names for the same values.
        BasicAuthentication = HTTPBasicAuthentication
    }
}
