namespace Core
{
    /// <summary>
    /// A platform window that shared code can hand on as the parent of the windows it opens.
    /// </summary>
    public interface IWindow
    {
    }
}
