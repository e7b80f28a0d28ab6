/*
 * Exposes the current filter text as a read-only string.
 */
namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface IFilter
    {
        string FilterText { get; }
    }
}
