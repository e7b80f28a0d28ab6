namespace Daldevel.RemoteDesktopManager.Business
{
    public enum Gender
    {
        Undefined,
        Female,
        Male
    }
}
