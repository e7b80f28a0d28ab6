using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a favorite folder keeps of an entry, to show it while the entry itself is not loaded.
    /// </summary>
    [Serializable]
    public class FavoritePayload
    {
        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; }

        public string Group { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string RepositoryID { get; set; }
    }
}
