namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The Bitwarden server an entry uses: its default one, or a custom address.
    /// </summary>
    public enum BitwardenHostMode
    {
        Default,
        Custom
    }
}
