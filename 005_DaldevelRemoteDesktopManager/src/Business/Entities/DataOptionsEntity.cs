namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a client asks the server for when it loads a data source's data: its cache, the version
    /// it holds and the repository.
    /// </summary>
    public class DataOptionsEntity
    {
        public string ConnectionCacheID { get; set; }

        public string RepositoryID { get; set; }

        public byte[] Version { get; set; }
    }
}
