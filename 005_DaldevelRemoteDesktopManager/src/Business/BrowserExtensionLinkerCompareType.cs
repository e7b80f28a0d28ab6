namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The browser extension linker compare type values: Domain, ExactMatch, Host, Never, ....
    /// </summary>
    public enum BrowserExtensionLinkerCompareType
    {
        Domain,
        ExactMatch,
        Host,
        Never,
        PublicDomain,
        RegularExpressionMatchHost,
        RegularExpressionMatchUrl,
        StartWith
    }
}
