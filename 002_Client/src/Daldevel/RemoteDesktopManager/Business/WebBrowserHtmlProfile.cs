namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which set of login control ids of a web entry is shown: the desktop page's or the mobile
    /// page's.
    /// </summary>
    public enum WebBrowserHtmlProfile
    {
        Default,
        Mobile
    }
}
