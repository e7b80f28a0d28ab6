namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A template for new handbook pages; templates are listed by SortPriority.
    /// </summary>
    public class HandbookTemplate
    {
        public int SortPriority { get; set; }
    }
}
