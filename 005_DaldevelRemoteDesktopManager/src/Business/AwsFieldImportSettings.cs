namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The aws field import settings values: Custom, GroupId, InstanceId, InstanceType, ....
    /// </summary>
    public enum AwsFieldImportSettings
    {
        Custom,
        GroupId,
        InstanceId,
        InstanceType,
        KeyName,
        Name,
        Platform,
        PrivateDNS,
        PrivateIP,
        PublicDNS,
        PublicIP,
        State,
        Tags
    }
}
