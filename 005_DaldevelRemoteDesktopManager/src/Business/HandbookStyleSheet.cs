namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A stylesheet of the data source's handbook: the CSS text that the document editors apply.
    /// </summary>
    public class HandbookStyleSheet
    {
        public string Data { get; set; }
    }
}
