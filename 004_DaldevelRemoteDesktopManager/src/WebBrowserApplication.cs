namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The web browser that opens a web entry.
    /// </summary>
    public enum WebBrowserApplication
    {
        Default,
        ApplicationDefault,
        Chrome,
        Edge,
        EmbeddedIE,
        Firefox,
        FirefoxPasswordExtractor,
        GoogleChrome,
        GoogleChromePasswordExtractor,
        InternetExplorer,
        Microsoft_Edge_Chromium,
        MozillaFirefox,
        Opera,
        OperaInternet,
        Safari
    }
}
