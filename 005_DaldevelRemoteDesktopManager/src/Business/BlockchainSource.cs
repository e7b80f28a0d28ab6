namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Where the details of a crypto currency address are looked up.
    /// </summary>
    public enum BlockchainSource
    {
        BlockchainCom
    }
}
