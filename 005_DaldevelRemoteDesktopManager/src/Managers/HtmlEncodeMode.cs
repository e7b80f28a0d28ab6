namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Whether variable values are HTML-encoded as they are put into a text.
    /// </summary>
    public enum HtmlEncodeMode
    {
        None,
        HtmlEncode
    }
}
