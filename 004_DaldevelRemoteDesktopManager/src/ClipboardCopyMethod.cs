namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How text is copied to the clipboard.
    /// </summary>
    public enum ClipboardCopyMethod
    {
        KeyBoardEvent,
        Unlimited
    }
}
