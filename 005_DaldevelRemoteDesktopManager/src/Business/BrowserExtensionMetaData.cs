namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the browser extension is told of an entry: its address and user name.
    /// </summary>
    public class BrowserExtensionMetaData
    {
        public string Url { get; set; }

        public string UserName { get; set; }
    }
}
