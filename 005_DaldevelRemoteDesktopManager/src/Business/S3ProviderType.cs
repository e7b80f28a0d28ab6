namespace Daldevel.RemoteDesktopManager.Business
{
    public enum S3ProviderType
    {
        Default,
        Aws,
        Custom,
        Greenqloud,
        HostEurope,
        GreenQloud = Greenqloud
    }
}
