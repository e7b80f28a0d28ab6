/*
 * Lists, saves, edits and deletes connection play lists by passing each call to the static
 * PlayListManager. The service holds no state, so every instance works on the same manager data.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class PlayListService : IPlayListService
    {
        public PlayListService()
        {
        }

        public string ServiceName
        {
            get
            {
                return "PlayListService";
            }
        }

        public void DeletePlayList(string name)
        {
            PlayListManager.DeletePlayList(name);
        }

        public ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            return PlayListManager.EditPlayList(playList);
        }

        public ConnectionPlayList[] GetPlayLists()
        {
            return PlayListManager.GetPlayLists();
        }

        /// <summary>
        /// overwrite defaults to true, so a caller that omits it asks the manager to overwrite. The
        /// bool result is the manager's.
        /// </summary>
        public bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            return PlayListManager.SavePlayList(playList, overwrite);
        }
    }
}
