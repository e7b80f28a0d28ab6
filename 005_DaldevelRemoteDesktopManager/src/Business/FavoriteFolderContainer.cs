using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The favorite folders of a user; the root folder has the empty name. CacheID changes on every
    /// save so that copies can be told apart.
    /// </summary>
    [Serializable]
    public class FavoriteFolderContainer
    {
        public string CacheID { get; set; }

        public List<FavoriteFolder> Folders { get; set; } = new List<FavoriteFolder>();

        public FavoriteFolder Find(string name)
        {
            return Folders.Find(f => f.Name == (name ?? string.Empty));
        }
    }
}
