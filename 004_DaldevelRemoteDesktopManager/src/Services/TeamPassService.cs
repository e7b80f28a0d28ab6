/*
 * Fetches one item from a TeamPass server and returns its login and password as a one-row,
 * two-column array.
 */
using System.Threading.Tasks;
using TeamPassManagement;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class TeamPassService : ITeamPassService
    {
        public string ServiceName => "TeamPassService";

        public string[,] GetItem(string host, string apikey, string id)
        {
            // These are static settings on TeamPassHelper, so they stay set for later calls.
            TeamPassHelper.Uri = host;
            TeamPassHelper.ApiKey = apikey;

            // This blocks the calling thread until the lookup finishes, and an empty result makes
            // res[0] throw.
            var res = Task.Run(() => TeamPassHelper.GetItemInformation(id)).Result;

            return new[,] { { res[0].Login, res[0].Password } };
        }
    }
}
