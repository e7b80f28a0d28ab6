/*
 * A selectable item that pairs an IImage with a display name.
 */
using Core.Graphics;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Controls
{
    public interface IImageItem
    {
        IImage Image { get; }
        string DisplayName { get; }
    }
}
