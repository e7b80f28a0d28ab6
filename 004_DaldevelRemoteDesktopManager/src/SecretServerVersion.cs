namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The Secret Server version.
    /// </summary>
    public enum SecretServerVersion
    {
        Cloud,
        SS10,
        v8,
        v9,
        v10 = SS10
    }
}
