/*
 * A two-value theme choice; by default ordering Light is 0 and Dark is 1.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum Theme
    {
        Light,
        Dark
    }
}
