namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The iterm option key type values: Meta.
    /// </summary>
    public enum ITermOptionKeyType
    {
        Meta
    }
}
