/*
 * Service contract that fetches an item by host, API key and id, returned as a two-dimensional
 * string array.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITeamPassService : IService
    {
        string[,] GetItem(string host, string apikey, string id);
    }
}
