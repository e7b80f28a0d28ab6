namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ProxySettingType
    {
        None,
        Default,
        System,
        Custom,
        Automatic,
        InternetExplorerOptions
    }
}
