namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The cyber ark api version values: Classic, CyberArkVaultV10, v10.
    /// </summary>
    public enum CyberArkApiVersion
    {
        Classic,
        CyberArkVaultV10,
        v10
    }
}
