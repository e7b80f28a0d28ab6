namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The style of a window kept in the options; the default is the only style yet.
    /// </summary>
    public enum WindowUIStyle
    {
        Default = 0
    }
}
