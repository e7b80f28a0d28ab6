namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The description mode values: Rtf, RTF, Simple, Text, ....
    /// </summary>
    public enum DescriptionMode
    {
        Rtf,
        RTF,
        Simple,
        Text,
        Url
    }
}
