namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ShortcutMappingMode
    {
        ShortcutNotMapped
    }
}
