/*
 * Describes a display: bounds, working area, primary flag and caption height.
 */
namespace Core
{
    public interface IScreen
    {
        double CaptionHeight { get; }

        IRectangle Bounds { get; }

        bool Primary { get; }

        IRectangle WorkingArea { get; }
    }
}
