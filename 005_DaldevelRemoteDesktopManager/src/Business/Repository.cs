using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A vault a user or role has access to, as kept in the user's security settings.
    /// </summary>
    [Serializable]
    public class Repository
    {
        public Repository()
        {
        }

        public Repository(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; set; }
    }
}
