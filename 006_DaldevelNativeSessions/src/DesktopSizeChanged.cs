/*
 * Raised with the new width and height after a resize.
 */
namespace Daldevel.NativeSessions
{
    public delegate void DesktopSizeChanged(int width, int height);
}
