namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The style of a window kept in the options; no style has a name of its own yet.
    /// </summary>
    public enum WindowUIStyle
    {
    }
}
