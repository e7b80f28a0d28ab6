namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The vault root label values: Connection, None, OnlyVaultName.
    /// </summary>
    public enum VaultRootLabel
    {
        Connection,
        None,
        OnlyVaultName
    }
}
