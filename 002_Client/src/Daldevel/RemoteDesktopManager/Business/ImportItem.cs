namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One row of the import list: what is shown for an entry about to be imported, and the
    /// entry itself in Tag. ExistList names the existing entries with the same host.
    /// </summary>
    public class ImportItem
    {
        public ImportItem(string group, string name, string host, object tag)
        {
            this.Group = group;
            this.Name = name;
            this.Host = host;
            this.Tag = tag;
        }

        public string ExistList { get; set; }

        public string Group { get; set; }

        public string Host { get; set; }

        public string Name { get; set; }

        public object Tag { get; set; }
    }
}
