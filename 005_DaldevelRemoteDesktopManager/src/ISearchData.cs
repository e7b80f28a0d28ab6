namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A criterion of an advanced search.
    /// </summary>
    public interface ISearchData
    {
    }
}
