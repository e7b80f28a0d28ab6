/*
 * Exposes the favorite folders kept by FavoriteManager through the CustomFolderManager interface,
 * so lookups and edits all go to that one shared store. Find returns the first folder whose ID
 * list holds the connection's ID as text, compared without regard to case, or null when none does.
 * The add and delete methods save the folder list to storage straight after each change.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class FavoriteCustomFolderManager : CustomFolderManager
    {
        /// <summary>
        ///     Gets the custom folder.
        /// </summary>
        /// <value>The custom folder.</value>
        public override ICustomConnectionFolder[] Folders
        {
            get
            {
                return FavoriteManager.Folders;
            }
        }

        /// <summary>
        ///     Gets the custom folder.
        /// </summary>
        /// <value>The custom folder.</value>
        public override ICustomConnectionFolder Find(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var folders = FavoriteManager.Folders;

            // The ID is turned into text once before the loop, because each folder keeps its
            // connection IDs as strings.
            var tempIds = connection.ID.ToString();

            foreach (var folder in folders)
            {
                if (folder.IDs.Contains(tempIds, StringComparer.CurrentCultureIgnoreCase))
                {
                    return folder;
                }
            }

            return null;
        }

        public void AddFolder(string currentGroup, string name)
        {
            FavoriteManager.AddFolder(currentGroup, name);
            // Saving after every change keeps the stored favorites in step with the list in
            // memory.
            FavoriteManager.SaveFavoriteFolders();
        }        

        public void DeleteFolder(string customFolderName)
        {
            FavoriteManager.DeleteFolder(customFolderName);
            FavoriteManager.SaveFavoriteFolders();
        }
    }
}
