namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The proxy mode values: CustomProxy, GlobalProfileSetting, LinkedProxy, None, ....
    /// </summary>
    public enum ProxyMode
    {
        CustomProxy,
        GlobalProfileSetting,
        LinkedProxy,
        None,
        NoProxy,
        SpecificProxySetting
    }
}
