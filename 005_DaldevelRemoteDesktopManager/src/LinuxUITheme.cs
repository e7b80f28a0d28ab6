/*
 * Linux UI theme choices numbered explicitly from 0 to 7, so each name keeps a fixed value.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum LinuxUITheme
    {
        Light = 0,
        Dark = 1,
        System = 2,
        SystemDark = 3,
        MacDark = 4,
        XpBlue = 5,
        AdwaitaLight = 6,
        AdwaitaDark = 7
    }
}
