namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PrivateSearchStringResultType
    {
        Invalid,
        Valid,
        Similar,
        Exact,
        StartWith
    }
}
