namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The aws host type values: IpAddress, PrivateDns, PrivateIpAddress, PublicDns.
    /// </summary>
    public enum AwsHostType
    {
        IpAddress,
        PrivateDns,
        PrivateIpAddress,
        PublicDns
    }
}
