using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a data source shows of an entry without loading it: its kind, name and group.
    /// </summary>
    public class ConnectionMetaDataEntity
    {
        public ConnectionType ConnectionType { get; set; }

        public string Group { get; set; }

        public string Name { get; set; }
    }
}
