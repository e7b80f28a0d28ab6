namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a KeePass credential entry reaches the database: the file itself, or KeePass 2's web XML.
    /// </summary>
    public enum KeePassMethod
    {
        Default,
        KeePass2WebXml
    }
}
