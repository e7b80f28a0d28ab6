namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UserRoamingSettingType
    {
        Favorites
    }
}
