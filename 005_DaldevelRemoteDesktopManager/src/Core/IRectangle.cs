/*
 * Read-only rectangle geometry in doubles, exposing position, size and edges.
 */
namespace Core
{
    public interface IRectangle
    {
        double Bottom { get; }

        double Height { get; }

        double Left { get; }

        double Right { get; }

        double Top { get; }

        double Width { get; }

        double X { get; }

        double Y { get; }
    }
}
