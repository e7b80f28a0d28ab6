namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The 1Password server region.
    /// </summary>
    public enum OnePasswordWebEndpoint
    {
        Auto,
        Browser_Ca,
        Browser_One,
        Global
    }
}
