/*
 * Viewer that receives debug and profiler text and reports whether it is visible.
 */
namespace Core
{
    using System.Windows.Forms;

    public interface IProfilingViewer
    {
        void LogDebug(string text);

        void LogProfiler(string text);

        bool Visible { get; }
    }
}
