/*
 * Service contract to list, edit, save and delete ConnectionPlayList items; deletion is by name.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System.Windows.Forms;

    public interface IPlayListService : IService
    {
        void DeletePlayList(string name);

        ConnectionPlayList EditPlayList(ConnectionPlayList playList);

        ConnectionPlayList[] GetPlayLists();

        /// <summary>
        /// When omitted, overwrite defaults to true.
        /// </summary>
        bool SavePlayList(ConnectionPlayList playList, bool overwrite = true);
    }
}
