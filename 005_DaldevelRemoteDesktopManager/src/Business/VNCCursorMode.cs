namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The vnccursor mode values: Local, NoMouseCursor, Remote.
    /// </summary>
    public enum VNCCursorMode
    {
        Local,
        NoMouseCursor,
        Remote
    }
}
