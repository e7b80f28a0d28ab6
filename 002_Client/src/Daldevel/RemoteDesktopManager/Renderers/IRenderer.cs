/*
 * Renderer contract holding a memory buffer and zoom, taking region updates, building thumbnails,
 * and mapping input coordinates through ScaleInput to an int pair.
 */
using Daldevel.NativeSessions;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    public interface IRenderer
    {
        IMemoryBuffer MemoryBuffer { get; }
        float Zoom { get; set; }

        Pixbuf GetThumbnail(int width, int height);
        void Initialize(IMemoryBuffer memoryBuffer, int width, int height);
        void RegionUpdated(Rectangle rect);

        (int, int) ScaleInput(int x, int y);
    }
}
