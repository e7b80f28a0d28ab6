namespace Daldevel.RemoteDesktopManager.Business
{
    public enum GroupCategory
    {
        Default,
        General
    }
}
