namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a wallet data entry.
    /// </summary>
    public enum DataEntryWalletType
    {
        Database,
        Db2,
        VM
    }
}
