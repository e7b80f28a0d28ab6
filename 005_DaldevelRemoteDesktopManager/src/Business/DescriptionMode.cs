namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How an entry's description is kept: plain text (the default), RTF or a URL.
    /// </summary>
    public enum DescriptionMode
    {
        Text,
        Rtf,
        Url,
        RTF = Rtf,
        Simple = Text
    }
}
