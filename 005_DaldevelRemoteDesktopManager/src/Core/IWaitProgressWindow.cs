/*
 * Lets long work push an integer progress value to a waiting window.
 */
namespace Core
{
    public interface IWaitProgressWindow
    {
        void SetProgress(int progress);
    }
}
